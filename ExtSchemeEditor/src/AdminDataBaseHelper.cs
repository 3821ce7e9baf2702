using Scada.Admin.Project;

namespace Scada.Admin.Extensions.ExtSchemeEditor
{
    public static class AdminDataBaseHelper
    {
        /// <summary>
        /// The channels of the configuration database, in the order of its channel table.
        /// </summary>
        public static IEnumerable<CnlDto> GetCnlDto(this ConfigDatabase configDatabase) =>
            configDatabase.CnlTable.Enumerate().Select(cnl => new CnlDto
            {
                CnlNum = cnl.CnlNum,
                Name = cnl.Name,
                ChannelType = cnl.CnlTypeID,
                DataType = cnl.DataTypeID
            });
    }
}
