using Scada.Data.Models;

namespace Bridavel.Alarm.Logic
{
    public partial class AlarmLogic
    {
        /// <summary>
        /// Gets the server's current data of a channel that a slice does not hold.
        /// </summary>
        private CnlData GetCurrentData(int cnlNum) => ServerContext.GetCurrentData(cnlNum);
    }
}
