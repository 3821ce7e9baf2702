/*
 * Code-behind for the device configuration window. A CloseDeviceConfigViewMessage sent through the
 * default weak-reference messenger closes the window, and Window_Closed then calls CloseWin on the
 * shared view model from ViewModelLocatorCustom.
 */
using System;
using CommunityToolkit.Mvvm.Messaging;
using Scada.Comm.Drivers.DrvOpcUa.View.ViewModels;
using System.Windows;
using System.Windows.Controls;
using Scada.Comm.Drivers.DrvOpcUa.View.Messages;

namespace Scada.Comm.Drivers.DrvOpcUa.View.Views
{
    /// <summary>
    /// DeviceConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceConfigView : Window
    {
        public DeviceConfigView()
        {
            InitializeComponent();
            //注册接收关闭消息
            WeakReferenceMessenger.Default.Register<DeviceConfigView, CloseDeviceConfigViewMessage>(this, (recipient, message) =>
            {
                // The messenger passes this window back as the recipient, so the lambda captures
                // nothing from the constructor.
                recipient.ViewClose(message);
            });

        }
        private void ViewClose(CloseDeviceConfigViewMessage closeDevice)
        {
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            var viewModel = ViewModelLocatorCustom.DeviceConfigVm;
            viewModel.CloseWin();
        }
    }
}
