using Scada.Comm.Config;
using Scada.Comm.Devices;
using Scada.Comm.Drivers;

namespace DrvLocalPersister.View;

public class DrvLocalPersisterView : DriverView
{
    public DrvLocalPersisterView()
    {
        // Only devices have a properties window, through DevLocalPersisterView.ShowProperties.
        CanCreateDevice = true;
        CanShowProperties = false;
    }


    /// <summary>
    /// Gets the driver name.
    /// </summary>
    public override string Name => "LocalPersister Driver";

    /// <summary>
    /// Gets the driver description.
    /// </summary>
    public override string Descr => 
        """
        The Local Data Persister enables persistent loading of local data files.
                It maps file formats to operational channels.
        """;


    /// <summary>
    /// Creates a new device view.
    /// </summary>
    public override DeviceView CreateDeviceView(LineConfig lineConfig, DeviceConfig deviceConfig)
    {
        // Each device gets its own view and so its own store connection.
        return new DevLocalPersisterView(this, lineConfig, deviceConfig);
    }
}
