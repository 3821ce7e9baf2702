/*
 * One tag's value and status, identified by tag code; the value is untyped.
 */
namespace Scada.Comm.Models
{
    public class TagDataPoint
    {
        public string TagCode { get; set; }
        public object Value { get; set; }
        public int Status { get; set; }
    }
}
