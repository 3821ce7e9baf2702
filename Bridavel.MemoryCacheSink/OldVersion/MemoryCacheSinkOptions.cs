/*
 * Holds the settings, the read contract and the late-data choice for the in-memory channel cache.
 * MemoryCacheSink reads Enable, CacheDurationSeconds and LateDataPolicy on each write, and reads
 * CacheString and CacheStrucht once in its constructor to pick the payload types it keeps.
 */
using Scada.Data.Dto.DataQuery;
using Scada.Data.Models;
using Scada.Server.Interfaces;

namespace Bridavel.MemoryCacheSink;

public class MemoryCacheSinkOptions
{
    /// <summary>
    /// While false, WriteAsync returns at once and stores nothing.
    /// </summary>
    public bool Enable { set; get; } = false;
    /// <summary>
    /// 缓存计算机时间时间秒
    /// </summary>
    public int CacheDurationSeconds { get; set; }
    /// <summary>
    /// Discard drops slices older than a channel's last item; InsertOrdered places them in time
    /// order.
    /// </summary>
    public LateDataPolicy LateDataPolicy { get; set; } = LateDataPolicy.Discard;
    /// <summary>
    /// 是否缓存用户过滤/加工后的字符串数据(UserFilteredCnlObs, UserFilteredStringCnlObs)
    /// </summary>
    public bool CacheString { get; set; } = false;
    /// <summary>
    /// 是否缓存Struct数据(XmlEncodedCnlObs)
    /// </summary>
    public bool CacheStrucht { get; set; } = false;
}

public interface IMemoryCacheSink : ICurrentDataSink
{
    // 基础读取方式（保持兼容）
    IReadOnlyList<CnlData> GetChannelHistory(string cnlKey);
    bool TryGetLatest(string cnlKey, out CnlData? data);

    Dictionary<string, CnlData> GetLatestBatch(IEnumerable<string> cnlKeys);
    Dictionary<string, IReadOnlyList<CnlData>> GetHistoryBatch(IEnumerable<string> cnlKeys);
    /// <summary>
    /// 趋势查询  等价于InfluxDB的Query
    /// </summary>
    ValueTask<QueryTrendResponse> QueryTrend(QueryTrendRequest request);
}
public enum LateDataPolicy
{
    /// <summary>
    /// 只保留最新数据，旧数据直接丢弃（默认）
    /// </summary>
    Discard,     

    /// <summary>
    /// 严格按时间戳排序插入，保证队列永远有序（重度迟到容忍）
    /// </summary>
    InsertOrdered 
}
