// Stand-in for the base SCADA platform: the channel entity of the configuration database.
namespace Scada.Data.Entities
{
    public class Cnl
    {
        public int CnlNum { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// The channel's type in the configuration database's channel type table.
        /// </summary>
        public int CnlTypeID { get; set; }
        public int? DataTypeID { get; set; }
        public int? DataLen { get; set; }
        public int? DeviceNum { get; set; }
        public string TagCode { get; set; }
    }
}
