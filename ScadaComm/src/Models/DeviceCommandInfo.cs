/*
 * Plain data holder for one device command: its timestamp, code, number and display text.
 */
namespace Scada.Comm.Models
{
    public class DeviceCommandInfo
    {
        public DateTime Timestamp { get; set; }

        public string CmdCode { get; set; }
        public int CmdNum { get; set; }
        public string CommandDisplay { get; set; }
    }
}
