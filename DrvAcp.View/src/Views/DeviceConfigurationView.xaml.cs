/*
 * Window that closes itself when a CloseDeviceConfigViewMessage arrives on the default messenger.
 * It notifies the shared device-configuration view model once it has closed.
 */
using CommunityToolkit.Mvvm.Messaging;
using Scada.Comm.Drivers.DrvAcp.View.Messages;
using Scada.Comm.Drivers.DrvAcp.View.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Scada.Comm.Drivers.DrvAcp.View.Views
{
    /// <summary>
    /// DeviceConfigurationView.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceConfigurationView : Window
    {
        public DeviceConfigurationView()
        {
            InitializeComponent();
            // The weak-reference messenger does not keep this window alive. The handler reaches
            // the window through the recipient argument rather than capturing it.
            WeakReferenceMessenger.Default.Register<DeviceConfigurationView, CloseDeviceConfigViewMessage>(this, (recipient, message) =>
            {
                recipient.ViewClose(message);
            });
        }
        private void ViewClose(CloseDeviceConfigViewMessage closeDevice)
        {
            this.Close();
        }
        private void Window_Closed(object sender, System.EventArgs e)
        {
            // Runs on every close, whether the message or the user closed the window.
            ViewModelLocatorCustom.DeviceConfigVm.CloseWin();
        }
    }
}
