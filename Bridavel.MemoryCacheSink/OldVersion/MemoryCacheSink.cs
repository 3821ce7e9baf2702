/*
 * Keeps a rolling window of recent data for each channel in memory and answers history,
 * latest-value and trend queries from it. WriteAsync keeps only batch items whose payload type was
 * enabled in the constructor. It stamps each with the slice time, puts it into a linked list per
 * channel number ordered by that time, and trims entries older than CacheDurationSeconds from the
 * head. Readers look up the same list, lock it, and filter by age again, because trimming happens
 * only on writes. QueryTrend uses the timestamped history to return a time-aligned matrix of
 * numeric values across channels.
 */
using Scada.Data.Dto.DataQuery;
using Scada.Data.Models;
using Scada.Extension;
using Scada.Server.Interfaces;
using Scada.Server.Models;
using Scada.Transport;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Bridavel.MemoryCacheSink;

/// <summary>
/// Pairs a stored value with the slice timestamp it was written under; that timestamp drives
/// ordering, expiry and trend alignment.
/// </summary>
public class CacheItem
{
    public CnlData Data { get; }
    public DateTime Timestamp { get; }
 public CacheItem(CnlData data, DateTime timestamp)
    {
        Data = data;
        Timestamp = timestamp;
    }
}

public class MemoryCacheSink : IMemoryCacheSink
{
    private readonly MemoryCacheSinkOptions _options;
    private HashSet<PayloadType> SupportedPayloadTypes { get; } = [];
    /// <summary>
    /// Keyed by the channel number as a string. WriteAsync keeps each list in ascending Timestamp
    /// order, and the list itself is the lock object for every read and write of it.
    /// </summary>
    private readonly ConcurrentDictionary<string, LinkedList<CacheItem>> _cache = new();


    /// <summary>
    /// Four payload types are always cached. CacheString adds the two user-filtered kinds and
    /// CacheStrucht adds the XML-encoded kind; WriteAsync drops any other type.
    /// </summary>
    public MemoryCacheSink(MemoryCacheSinkOptions options)
    {
        _options = options;
        SupportedPayloadTypes.Add(PayloadType.Resend);
        SupportedPayloadTypes.Add(PayloadType.BinaryEncodedCnlObs);
        SupportedPayloadTypes.Add(PayloadType.HexEncodedCnlObs);
        SupportedPayloadTypes.Add(PayloadType.JsonEncodedCnlObs);

        if (options.CacheString)
        {
            SupportedPayloadTypes.Add(PayloadType.UserFilteredCnlObs);
            SupportedPayloadTypes.Add(PayloadType.UserFilteredStringCnlObs);
        }

        if (options.CacheStrucht)
        {
            SupportedPayloadTypes.Add(PayloadType.XmlEncodedCnlObs);
        }
    }

    /// <summary>
    /// The cutoff is UTC now minus CacheDurationSeconds, computed once per batch. The whole batch
    /// shares sliceTimestamp, so either every kept item is dropped as too old or each one is placed
    /// by the late-data policy.
    /// </summary>
    public Task WriteAsync(List<CnlDataItem> batch, DateTime sliceTimestamp)
    {
        if (!_options.Enable || batch == null || batch.Count == 0)
            return Task.CompletedTask;

        batch = batch.Where(x => SupportedPayloadTypes.Contains(x.Data.PayloadType)).ToList();

        var minTime = DateTime.UtcNow.AddSeconds(-_options.CacheDurationSeconds);
        foreach (var item in batch)
        {
            var key = item.CnlNum.ToString();
            // The list is created here even when the slice is then dropped as too old, which
            // leaves an empty entry for that key.
            var cacheList = _cache.GetOrAdd(key, _ => new LinkedList<CacheItem>());

            lock (cacheList)
            {
                // 过滤事件：时间太老直接丢弃
                if (sliceTimestamp < minTime)
                {
                    continue;
                }

                // === Late Data 处理逻辑 ===
                if (_options.LateDataPolicy == LateDataPolicy.Discard)
                {
                    // 策略1：只追加不早于最后一条的数据。
                    if (cacheList.Last != null && sliceTimestamp < cacheList.Last.Value.Timestamp)
                    {
                        // 收到了乱序的旧数据，但我们只关心最新状态，直接丢弃
                        continue;
                    }
                    // Equal timestamps are accepted and appended, so a channel can hold several
                    // items at one instant; only strictly earlier slices are dropped.
                    cacheList.AddLast(new CacheItem(item.Data, sliceTimestamp));
                }
                else // LateDataPolicy.InsertOrdered
                {
                    // 策略2：严格有序插入（O(N) 尾部扫描，消耗略高，但能保证绝对正确的时序）
                    if (cacheList.Last == null || sliceTimestamp >= cacheList.Last.Value.Timestamp)
                    {
                        cacheList.AddLast(new CacheItem(item.Data, sliceTimestamp));
                    }
                    else
                    {
                        // 重度 Late Data：寻找第一个比它新的节点，插入它前面
                        var current = cacheList.Last;
                        // Walks back from the tail past every node newer than the slice and stops
                        // at the first one at or before it, so equal timestamps land after
                        // existing ones. Example: with 10,20,30 stored, slice 15 stops at 10 and
                        // the list becomes 10,15,20,30.
                        while (current != null && sliceTimestamp < current.Value.Timestamp)
                        {
                            current = current.Previous;
                        }

                        if (current == null)
                        {
                            // Reached when the slice is older than every stored item, e.g. slice 5
                            // into 10,20,30.
                            cacheList.AddFirst(new CacheItem(item.Data, sliceTimestamp));
                        }
                        else
                        {
                            cacheList.AddAfter(current, new CacheItem(item.Data, sliceTimestamp));
                        }
                    }
                }

                // 从头部常规清理过期数据
                while (cacheList.First != null && cacheList.First.Value.Timestamp < minTime)
                {
                    // The list stays sorted, so all expired items sit at the head and trimming can
                    // stop at the first fresh one.
                    cacheList.RemoveFirst();
                }
            }
        }

        return Task.CompletedTask;
    }

    // --- 单个读取 ---
    public IReadOnlyList<CnlData> GetChannelHistory(string cnlKey)
    {
        // An unknown key yields an empty array; a known key returns a new list built under the
        // lock, oldest first.
        if (_cache.TryGetValue(cnlKey, out var cacheList))
        {
            lock (cacheList)
            {
                var now = DateTime.UtcNow;
                var minTime = now.AddSeconds(-_options.CacheDurationSeconds);

                // 这里不需要 .Where，因为 Write 阶段已经清理过了。但为了安全性（读时再次过期）可以保留
                return cacheList.Where(x => x.Timestamp >= minTime).Select(x => x.Data).ToList();
            }
        }
        return Array.Empty<CnlData>();
    }

    /// <summary>
    /// Scans back from the newest node, so the first fresh node found is the latest. Returns false
    /// when the key is missing or every item has aged past the window.
    /// </summary>
    public bool TryGetLatest(string cnlKey, out CnlData? data)
    {
        data = null;
        if (_cache.TryGetValue(cnlKey, out var cacheList))
        {
            lock (cacheList)
            {
                var now = DateTime.UtcNow;
                var minTime =  now.AddSeconds(-_options.CacheDurationSeconds);

                // 找最后一个不过期的
                for (var node = cacheList.Last; node != null; node = node.Previous)
                {
                    if (node.Value.Timestamp >= minTime)
                    {
                        data = node.Value.Data;
                        return true;
                    }
                }
            }
        }
        return false;
    }

    // --- 批量读取 ---
    public Dictionary<string, CnlData> GetLatestBatch(IEnumerable<string> cnlKeys)
    {
        var result = new Dictionary<string, CnlData>();
        // Keys with no fresh value are left out, and a repeated key just overwrites its own entry.
        foreach (var key in cnlKeys)
        {
            if (TryGetLatest(key, out var data))
            {
                result[key] = data;
            }
        }
        return result;
    }

    /// <summary>
    /// Channels whose history is empty after the age filter are omitted, so a missing key means no
    /// data.
    /// </summary>
    public Dictionary<string, IReadOnlyList<CnlData>> GetHistoryBatch(IEnumerable<string> cnlKeys)
    {
        var result = new Dictionary<string, IReadOnlyList<CnlData>>();
        foreach (var key in cnlKeys)
        {
            var history = GetChannelHistory(key);
            if (history.Count > 0)
            {
                result[key] = history;
            }
        }
        return result;
    }



    // === 以下为新增：带时间戳的方法 ===

    public IReadOnlyList<(DateTime Timestamp, CnlData Data)> GetChannelHistoryWithTimestamp(string cnlKey)
    {
        if (_cache.TryGetValue(cnlKey, out var cacheList))
        {
            lock (cacheList)
            {
                var now = DateTime.UtcNow;
                var minTime = now.AddSeconds(-_options.CacheDurationSeconds);

                return cacheList
                    .Where(x => x.Timestamp >= minTime)
                    .Select(x => (x.Timestamp, x.Data))
                    .ToList();
            }
        }
        return Array.Empty<(DateTime, CnlData)>();
    }

    public Dictionary<string, IReadOnlyList<(DateTime Timestamp, CnlData Data)>> GetHistoryBatchWithTimestamp(IEnumerable<string> cnlKeys)
    {
        var result = new Dictionary<string, IReadOnlyList<(DateTime, CnlData)>>();
        foreach (var key in cnlKeys)
        {
            var history = GetChannelHistoryWithTimestamp(key);
            if (history.Count > 0)
            {
                result[key] = history;
            }
        }
        return result;
    }

    /// <summary>
    /// Mutates the caller's request when Mode is Auto, turning it into a Duration query over the
    /// full cache window; e.g. CacheDurationSeconds 300 gives Duration 300000 ms.
    /// </summary>
    public async ValueTask<QueryTrendResponse> QueryTrend(QueryTrendRequest request)
    {
        // 强制修改查询模式
        if (request != null && request.Mode == QueryMode.Auto)
        {
            // 强制转为 基于时长 的查询模式
            request.Mode = QueryMode.Duration;
            // 强制时长设为缓存的时长，这样无论计时起点是什么，都能查询到全部缓存数据
            request.Duration = _options.CacheDurationSeconds * 1000;
        }


        if (request == null || request.Cnls == null || request.Cnls.Count == 0)
            return new QueryTrendResponse { Timestamp = new List<DateTime>(), ResultSet = new() };

        // 1. 从内存缓存获取包含绝对物理时间戳的历史数据
        var rawHistoryWithTime = GetHistoryBatchWithTimestamp(request.Cnls);

        // 2. 提取并去重「所有」通道的时间戳，并使用 HashSet 从极速查询
        var allTimestamps = new HashSet<DateTime>();
        foreach (var channelHistory in rawHistoryWithTime.Values) // channelHistory 的元素类型是 (DateTime Timestamp, CnlData Data)
        {
            foreach (var item in channelHistory)
            {
                var timestamp = item.Timestamp;

                // 数据过滤，策略屏蔽同样适用于查询阶段
                if (request.Mode == QueryMode.Times)
                {
                    // Times-mode bounds are inclusive at both ends, and either bound may be
                    // absent.
                    if (request.TimeStart != null && timestamp < request.TimeStart.Value) continue;
                    if (request.TimeEnd != null && timestamp > request.TimeEnd.Value) continue;
                }
                else if (request.Mode == QueryMode.Duration)
                {
                    if (request.Duration != null)
                    {
                        // The start is recomputed from UtcNow for each item, so only samples
                        // within the last Duration milliseconds count.
                        var startTime = DateTime.UtcNow.AddMilliseconds(-request.Duration.Value);
                        if (timestamp < startTime) continue;
                    }
                }

                // The sorted union of surviving timestamps across channels forms the shared time
                // axis. Example: channel A at t1,t3 and B at t2 give axis t1,t2,t3, row A
                // [a1,NaN,a3] and row B [NaN,b2,NaN].
                allTimestamps.Add(timestamp);
            }
        }
        // 对物理时间戳进行升序排序
        var timestamps = allTimestamps.OrderBy(x => x).ToList();

        // 3. 组装 ResultSet 数据矩阵
        var resultSet = new Dictionary<string, List<double>>();

        // 遍历请求的所有通道
        foreach (var cnlKey in request.Cnls)
        {
            // 查看该通道是否有数据
            if (!rawHistoryWithTime.TryGetValue(cnlKey, out var channelHistory) || channelHistory.Count == 0)
            {
                // 缺失了数据或者采集超时用 NaN 从表全填充
                resultSet[cnlKey] = Enumerable.Repeat(double.NaN, timestamps.Count).ToList();
                // Every requested channel gets a row as long as the time axis, even when it has no
                // cached data.
                continue;
            }

            // 转换为字典以使用极速查找
            // The write path can store two samples with the same timestamp; the later one is used.
            var dataDict = channelHistory.GroupBy(x => x.Timestamp).ToDictionary(g => g.Key, g => g.Last().Data);
            var channelData = new List<double>(timestamps.Count);

            // 这里的 dt 是唯一的物理时间戳，绝对能对齐！
            foreach (var dt in timestamps)
            {

                // A timestamp this channel lacks becomes NaN, as does a value that TryGetNumber
                // cannot read as a number.
                if (dataDict.TryGetValue(dt, out var cnlData) && cnlData.TryGetNumber(out var value))
                {
                    channelData.Add(value);
                }
                else
                {
                    channelData.Add(double.NaN);
                }
            }

            resultSet[cnlKey] = channelData;
        }


        // 根据Order调整数据的先后顺序
        if (request.Order == OrderType.Reverse)
        {
            // 反转时间戳
            timestamps.Reverse();

            // 反转每个通道的数据
            foreach (var channelData in resultSet.Values)
            {
                // List.Reverse works in place, so the timestamps and every row flip together and
                // stay aligned.
                channelData.Reverse();
            }
        }

        // 组装并返回响应
        return await Task.FromResult(new QueryTrendResponse
        {
            Timestamp = timestamps,
            ResultSet = resultSet
        });
    }
}
