using Scada.Data.Dto.DataQuery;
using Scada.Server.Interfaces;
using System.Threading.Tasks;

namespace Bridavel.InfluxDBSink.Interfaces;

public interface IInfluxDBSink : ICurrentDataSink
{


    /// <summary>
    /// Starts the scheduled cleanup jobs; this runs asynchronously and is awaited by callers.
    /// </summary>
    Task StartSchedulerAsync();

    /// <summary>
    /// Query statistical data from the sink plugin.
    /// </summary>
    ValueTask<QuerySeriesResponse> QueryStatistics(QuerySeriesRequest request);
}
