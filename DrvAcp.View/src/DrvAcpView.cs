using Scada.Comm.Config;
using Scada.Comm.Devices;

namespace Scada.Comm.Drivers.DrvAcp.View
{
    /// <summary>
    /// Represents a driver view for the ACP driver.
    /// </summary>
    public class DrvAcpView : DriverView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DrvAcpView"/> class.
        /// </summary>
        public DrvAcpView()
        {
            // Lets the host create devices for this driver, each handled through CreateDeviceView.
            CanCreateDevice = true;
        }

        /// <summary>
        /// Gets the driver code.
        /// </summary>
        public override string Name => "DrvAcp";

        /// <summary>
        /// Gets the driver description.
        /// </summary>
        public override string Descr =>
            "Facilitates communication with controllers using the ACP protocol for advanced control processes";

        /// <summary>
        /// Creates a device view for this driver.
        /// </summary>
        public override DeviceView CreateDeviceView(LineConfig lineConfig, DeviceConfig deviceConfig)
        {
            // Each device gets its own view bound to the given line and device configuration.
            return new DevAcpView(this, lineConfig, deviceConfig);
        }
    }
}
