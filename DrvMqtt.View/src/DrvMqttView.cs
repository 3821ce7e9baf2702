/*
 * Registers the MQTT driver with the configuration UI. It reports a fixed name and description,
 * allows devices to be created, and returns a DevMqttView for every line and device configuration
 * it is given.
 */
using Scada.Comm.Config;
using Scada.Comm.Devices;
using Scada.Comm.Drivers.DrvMqtt.View.Views;
using Scada.Comm.Drivers.DrvMqtt.View.ViewModels;

namespace Scada.Comm.Drivers.DrvMqtt.View
{
    public class DrvMqttView : DriverView
    {
        public DrvMqttView()
          : base()
        {
            CanCreateDevice = true;
        }

        public override string Name
        {
            get
            {
                // The driver name is a constant string.
                return "DrvMqtt";
            }
        }
        public override string Descr
        {
            get
            {
                return "Facilitates communication with controllers using the Mqtt protocol for advanced control processes";
            }
        }

        public override DeviceView CreateDeviceView(LineConfig lineConfig, DeviceConfig deviceConfig)
        {
            return new DevMqttView(this, lineConfig, deviceConfig);
        }
    }
}
