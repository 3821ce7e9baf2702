using ProtoBuf.Grpc;
using ProtoBuf.Grpc.Configuration;
using Scada.Data.Dto.DataQuery;

namespace Scada.Contract
{
    /// <summary>
    /// Data queries the server answers from its sinks: trend from the memory cache, statistics and
    /// calculations from the database sink, series from the InfluxDB sink.
    /// </summary>
    [Service("Scada.Query")]
    public interface IQueryContract
    {
        Task<QueryTrendResponse> QueryTrend(QueryTrendRequest request, CallContext context = default);
        Task<QuerySeriesResponse> QuerySeries(QuerySeriesRequest request, CallContext context = default);
        Task<QueryStatisticsResponse> QueryStats(QueryStatisticsRequest request, CallContext context = default);
        Task<QueryCalculateResponse> QueryCalc(QueryCalculateRequest request, CallContext context = default);
    }
}
