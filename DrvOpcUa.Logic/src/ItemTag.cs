/*
 * Pairs a device tag with the item configuration it was created for.
 */
using DeviceTag = Scada.Comm.Devices.DeviceTag;

namespace Scada.Comm.Drivers.DrvOpcUa.Logic;

internal class ItemTag
{
    public DeviceTag DeviceTag { init; get; }
    public Config.ItemConfig ItemConfig { init; get; }
}
