using CommunityToolkit.Mvvm.ComponentModel;
using System.Runtime.CompilerServices;

namespace Scada.Comm.Drivers.DrvMqtt.View.Models
{
    /// <summary>
    /// Класс модели представления Параметры подключения к MQTT
    /// </summary>
    public partial class MQTTConnectionOptionsVm:ObservableObject
    {
        /// <summary>
        /// Every field raises change notifications through generated properties, so bindings update
        /// as the user edits.
        /// </summary>
        [ObservableProperty]
        private string _IPAddress;
        [ObservableProperty]
        private string _UserName;
        [ObservableProperty]
        private string _Password;
        /// <summary>
        /// ushort keeps the port in the range 0 to 65535 without extra checks.
        /// </summary>
        [ObservableProperty]
        private ushort _Port;
        /// <summary>
        /// Whether the driver encrypts the link to the broker with TLS.
        /// </summary>
        [ObservableProperty]
        private bool _UseTls;
    }
}
