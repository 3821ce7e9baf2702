/*
 * Declares a current-data sink that also answers reads from its in-memory per-channel buffers:
 * full history, latest value, batched forms of both, and time-aligned trend queries.
 */
using Scada.Data.Dto.DataQuery;
using Scada.Data.Models;
using Scada.Server.Interfaces;

namespace Bridavel.MemoryCacheSink
{
    /// <summary>
    /// Chooses what the write path does when a sample's timestamp is earlier than the newest one
    /// already buffered for its channel.
    /// </summary>
    public enum LateDataPolicy
    {
        Discard,        // 丢弃迟到数据
        InsertOrdered   // 按时间戳插入到缓存中，保证缓冲区有序
    }

    /// <summary>
    /// 缓存库sink接口
    /// </summary>
    public interface IMemoryCacheSink : ICurrentDataSink
    {
        IReadOnlyList<CnlData> GetChannelHistory(string cnlKey);
        bool TryGetLatest(string cnlKey, out CnlData data);
        Dictionary<string, CnlData> GetLatestBatch(IEnumerable<string> cnlKeys);
        Dictionary<string, IReadOnlyList<CnlData>> GetHistoryBatch(IEnumerable<string> cnlKeys);
        /// <summary>
        /// 处理趋势数据查询请求，返回对齐的时间戳和各通道数据
        /// </summary>
        /// <param name="request">查询请求</param>
        /// <returns>趋势数据响应</returns>
        ValueTask<QueryTrendResponse> QueryTrend(QueryTrendRequest request);
    }
}
