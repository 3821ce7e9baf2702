/*
 * Code-behind for the security options window, which closes itself when a CloseMessages message
 * arrives through the default weak-reference messenger.
 */
using CommunityToolkit.Mvvm.Messaging;
using Scada.Comm.Drivers.DrvOpcUa.View.Messages;
using System.Windows;

namespace Scada.Comm.Drivers.DrvOpcUa.View.Views
{
    /// <summary>
    /// SecurityOptionsView.xaml 的交互逻辑
    /// </summary>
    public partial class SecurityOptionsView : Window
    {
        public SecurityOptionsView()
        {
            InitializeComponent();
            WeakReferenceMessenger.Default.Register<SecurityOptionsView, CloseMessages>(this, (recipient, message) =>
            {
                recipient.ViewClose(message);
            });
        }
        private void ViewClose(CloseMessages isclose)
        {
            // Unregistering before closing keeps any later CloseMessages from reaching this
            // window.
            WeakReferenceMessenger.Default.Unregister<CloseMessages>(this);
            Close();
        }
    }
}
