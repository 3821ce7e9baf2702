/*
 * Plain data holder for one device event: its time, message, tag code, status, and a value of any
 * type.
 */
namespace Scada.Comm.Models
{
    public class DeviceEventInfo
    {
        public DateTime Timestamp { get; set; }

        public string Message { get; set; }
        public string TagCode { get; set; }
        public int Status { get; set; }
        public object Value { get; set; }
    }
}
