/*
 * Contract for sending current and historical slices to the collector and fetching the next
 * command for a set of device numbers.
 */
using Scada.Data.Models;
using Scada.Protocol;

namespace Scada.Comm.Services
{
    public interface ICollectorInteraction
    {
        void WriteCurrentData(ICollection<Slice> slices, WriteDataFlags flags);
        TeleCommand GetCommand(List<int> deviceNums);
        void WriteHistoricalData(int deviceSliceArchiveMask, Slice destSlice, WriteDataFlags flags);
    }
}
