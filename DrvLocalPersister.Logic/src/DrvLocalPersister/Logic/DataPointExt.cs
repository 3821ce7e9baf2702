/*
 * Gives a point's tag code, its Id padded with zeros to four digits, so 7 becomes "0007".
 */
using Scada.Data.Entities;
using System.Text.Json.Serialization;

namespace DrvLocalPersister.Logic
{
    public static class DataPointExt
    {
        public static string GetCode(this DrvLocalPersister.Shared.DataPoint dp)
        {
            return dp.Id.ToString("D4");
        }
    }
}
