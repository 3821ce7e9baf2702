/*
 * Shows a WPF element modally in a borderless, topmost HandyControl popup centred on the screen.
 * If the element's data context implements ICloseEvent, raising that event closes the popup. If it
 * implements ITitle, the window caption follows the context's Title property. Keyboard interop is
 * enabled before the blocking ShowDialog call.
 */
using ScadaAdminPresentation.ViewModels.Interfaces;
using System.Windows;
using System.Windows.Data;
using System.Windows.Forms.Integration;

namespace Scada.Admin.App.Extension
{
    /// <summary>
    /// 有关窗口展示的扩展方法
    /// </summary>
    static class WpfExt
    {
        /// <summary>
        /// 以对话框的方式打开控件
        /// </summary>
        public static void ShowDialog(this FrameworkElement control,string title="")
        {
            var window = new HandyControl.Controls.PopupWindow()
            {
                PopupElement = control,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                AllowsTransparency = true,
                WindowStyle = WindowStyle.None,
                MinWidth = 0,
                MinHeight = 0,
                Title=title,
                Topmost=true
            };

            if (control?.DataContext is ICloseEvent closeEvent)
            {
                closeEvent.CloseEvent += (_, _) =>
                {
                    window.Close();
                };
            }

            if (control?.DataContext is ITitle)
            {
                Binding binding = new Binding
                {
                    Source = control.DataContext,
                    Path = new PropertyPath("Title"),
                    Mode = BindingMode.OneWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                };

                // Once set, this binding replaces the title argument as the window caption.
                BindingOperations.SetBinding(window, Window.TitleProperty, binding);
            }

            // This must run before ShowDialog, which blocks until the window closes.
            ElementHost.EnableModelessKeyboardInterop(window);
            window.ShowDialog();
        }
    }
}
