using Scada.Comm.Config;
using Scada.Comm.Devices;

namespace Scada.Comm.Drivers.DrvOpcUa.View
{
    /// <summary>
    /// Represents a driver view for the OPC UA driver.
    /// </summary>
    public class DrvOpcUaView : DriverView
    {
        public DrvOpcUaView()
        {
            CanCreateDevice = true;
        }

        /// <summary>
        /// Gets the driver code.
        /// </summary>
        public override string Name => "DrvOpcUa";

        /// <summary>
        /// Gets the driver description.
        /// </summary>
        public override string Descr => "Interacts with OPC UA servers: subscribes to their nodes and writes commands to them.";

        /// <summary>
        /// Creates a device view for this driver.
        /// </summary>
        public override DeviceView CreateDeviceView(LineConfig lineConfig, DeviceConfig deviceConfig)
        {
            return new DevOpcUaView(this, lineConfig, deviceConfig);
        }
    }
}
