// Stand-in for the base SCADA platform: the admin side of a driver, which edits the configuration
// of the driver's lines and devices.
using Scada.Comm.Config;
using Scada.Comm.Devices;

namespace Scada.Comm.Drivers
{
    /// <summary>
    /// A driver as the admin program sees it; the admin program sets AppDirs, whose ConfigDir holds the
    /// communicator configuration the driver's device views edit.
    /// </summary>
    public abstract class DriverView
    {
        public AppDirs AppDirs { get; set; }
        public abstract string Name { get; }
        public abstract string Descr { get; }
        public bool CanCreateDevice { get; protected set; }
        public bool CanShowProperties { get; protected set; }

        public virtual DeviceView CreateDeviceView(LineConfig lineConfig, DeviceConfig deviceConfig) => null;
    }
}

namespace Scada.Comm.Devices
{
    using Scada.Comm.Drivers;

    /// <summary>
    /// A device as the admin program sees it.
    /// </summary>
    public abstract class DeviceView(DriverView parentView, LineConfig lineConfig, DeviceConfig deviceConfig)
    {
        public DriverView ParentView { get; } = parentView;
        public AppDirs AppDirs => ParentView.AppDirs;
        public LineConfig LineConfig { get; } = lineConfig;
        public DeviceConfig DeviceConfig { get; } = deviceConfig;
        public int DeviceNum => DeviceConfig.DeviceNum;
        public bool CanShowProperties { get; protected set; }

        /// <summary>
        /// Shows the device's properties; true when the device configuration changed.
        /// </summary>
        public virtual bool ShowProperties() => false;

        public virtual PollingOptions GetPollingOptions() => new();

        /// <summary>
        /// Gets the channels the device proposes for its tags.
        /// </summary>
        public virtual ICollection<CnlPrototype> GetCnlPrototypes() => [];
    }
}
