/*
 * Session, command and request counts for a device, each paired with its error count; plain
 * settable integers with no logic.
 */
namespace Scada.Comm.Models
{
    /// <summary>
    /// Represents session statistics for a device.
    /// </summary>
    public class DeviceStatistics
    {
        public int SessionTotal { get; set; }
        public int SessionErrors { get; set; }
        public int CommandTotal { get; set; }
        public int CommandErrors { get; set; }
        public int RequestTotal { get; set; }
        public int RequestErrors { get; set; }
    }
}
