using CommunityToolkit.Mvvm.Messaging;
using Scada.Comm.Drivers.DrvMqtt.View.Messages;
using System.Windows;
using System.Windows.Controls;

namespace Scada.Comm.Drivers.DrvMqtt.View.Views
{
    /// <summary>
    /// Interaction logic for DevConfigView.xaml
    /// </summary>
    public partial class DevConfigView : Window
    {
        public DevConfigView()
        {
            InitializeComponent();

            // The weak registration does not keep the window alive, so a closed window does not
            // need to unregister for memory reasons.
            WeakReferenceMessenger.Default.Register<DevConfigView, CloseMqttViewMessage>(this, (recipient, message) =>
            {
                recipient.ViewClose(message);
            });
        }

        /// <summary>
        /// Закрывает окно по команде из вьюмодели конфиг нового устройства 
        /// </summary>
        private void ViewClose(CloseMqttViewMessage closeDevice)
        {
            // The message contents are not used; any CloseMqttViewMessage closes every registered
            // window.
            this.Close();
        }
    }
}
