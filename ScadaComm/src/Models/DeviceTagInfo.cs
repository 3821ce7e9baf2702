namespace Scada.Comm.Models
{
    /// <summary>
    /// Current value and status of one device tag, with its name.
    /// </summary>
    public class DeviceTagInfo : TagDataPoint
    {
        public string Name { get; set; }
    }
}
