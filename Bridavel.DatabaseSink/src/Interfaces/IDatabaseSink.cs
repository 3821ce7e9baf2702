/*
 * Extends the current-data sink contract with starting a scheduler and answering statistics and
 * calculation queries, both returned as ValueTask.
 */
using System.Threading.Tasks;

namespace Bridavel.DatabaseSink.Interfaces;

public interface IDatabaseSink : Scada.Server.Interfaces.ICurrentDataSink
{
    Task StartSchedulerAsync();
    ValueTask<Scada.Data.Dto.DataQuery.QueryStatisticsResponse> QueryStatistics(Scada.Data.Dto.DataQuery.QueryStatisticsRequest request);
    ValueTask<Scada.Data.Dto.DataQuery.QueryCalculateResponse> QueryCalculation(Scada.Data.Dto.DataQuery.QueryCalculateRequest request);
}
