// Stand-in for the base SCADA platform: channel data and data slices.
using System.Runtime.Serialization;
using Scada.Transport;

namespace Scada.Data.Models
{
    /// <summary>
    /// Value and status of one channel; Payload carries values that are not a plain double.
    /// </summary>
    [DataContract]
    public class CnlData
    {
        public CnlData() { }

        public CnlData(double val, int stat, Payload payload = null)
        {
            Val = val;
            Stat = stat;
            Payload = payload;
        }

        [DataMember(Order = 1)] public double Val { get; set; }
        [DataMember(Order = 2)] public int Stat { get; set; }
        [DataMember(Order = 3)] public Payload Payload { get; set; }

        public PayloadType PayloadType => Payload?.Type ?? PayloadType.Unknown;
    }

    /// <summary>
    /// Channel data of one moment; Data[i] belongs to CnlNums[i].
    /// </summary>
    [DataContract]
    public class Slice
    {
        public Slice() { }

        public Slice(DateTime timestamp, int[] cnlNums, CnlData[] data)
        {
            Timestamp = timestamp;
            CnlNums = cnlNums;
            Data = data;
        }

        [DataMember(Order = 1)] public DateTime Timestamp { get; set; }
        [DataMember(Order = 2)] public int[] CnlNums { get; set; }
        [DataMember(Order = 3)] public CnlData[] Data { get; set; }
        [DataMember(Order = 4)] public int DeviceNum { get; set; }
    }
}
