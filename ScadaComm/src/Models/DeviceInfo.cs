/*
 * Plain data holder that collects a device's title, driver, status, line, number and remote URL.
 * It also holds its last session and command times, its session statistics, and lists of current
 * tags, historical slices and commands.
 */
namespace Scada.Comm.Models
{
    /// <summary>
    /// Represents device information.
    /// </summary>
    public class DeviceInfo
    {
        public string Title { get; set; }
        public string DriverName { get; set; }
        public string Status { get; set; }

        public DateTime? LastSessionTime { get; set; }
        public DateTime? LastCommandTime { get; set; }
        public string LineName { get; set; }
        public string DeviceNum { get; set; }
        public string RemoteUrl { get; set; }

        public DeviceStatistics Statistics { get; set; }

        public List<DeviceTagInfo> CurrentTags { get; set; }
        public List<DeviceSliceInfo> HistoricalSlices { get; set; }
        public List<DeviceCommandInfo> Commands { get; set; } 
    }
}
