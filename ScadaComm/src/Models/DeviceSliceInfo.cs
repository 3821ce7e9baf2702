/*
 * Holds the tag values captured for a device at one timestamp.
 */
namespace Scada.Comm.Models
{
    public class DeviceSliceInfo
    {
        public DateTime Timestamp { get; set; }

        public List<TagDataPoint> DataPoints { get; set; }
    }
}
