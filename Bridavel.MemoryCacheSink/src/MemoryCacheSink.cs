/*
 * Keeps a rolling in-memory window of channel samples, one ascending linked list per channel key,
 * and serves history, latest-value and trend reads from it. WriteAsync filters each batch by
 * payload type, stamps every item with the batch's slice timestamp, places it according to the
 * late-data policy and prunes expired entries. Each access to a channel's list happens under a
 * lock on that list. Reads drop entries older than the retention window, measured from
 * DateTime.UtcNow at read time. QueryTrend builds on the timestamped batch read to align channels
 * on one shared time axis.
 */
using Scada.Data.Dto.DataQuery;
using Scada.Data.Models;
using Scada.Extension;
using Scada.Server.Interfaces;
using Scada.Server.Models;
using Scada.Transport;
using System.Collections.Concurrent;

namespace Bridavel.MemoryCacheSink
{

    public class MemoryCacheSink : IMemoryCacheSink
    {
        /// <summary>
        /// Boolean and the three numeric types are always accepted; string, datetime and JSON
        /// payloads only when the options enable them.
        /// </summary>
        private HashSet<PayloadType> SupportedPayloadTypes { get; } = [];

        private readonly MemoryCacheSinkOptions _options;
        /// <summary>
        /// Keys are the channel number's string form; each list is kept in ascending timestamp
        /// order and is its own lock object.
        /// </summary>
        private readonly ConcurrentDictionary<string, LinkedList<CacheItem>> _cache = new();

        public MemoryCacheSink(MemoryCacheSinkOptions options)
        {
            _options = options;
            SupportedPayloadTypes.Add(PayloadType.BOOLEAN);
            SupportedPayloadTypes.Add(PayloadType.INT64);
            SupportedPayloadTypes.Add(PayloadType.UINT64);
            SupportedPayloadTypes.Add(PayloadType.DOUBLE);

            if (options.CacheString)
            {
                SupportedPayloadTypes.Add(PayloadType.STRING);
                SupportedPayloadTypes.Add(PayloadType.DATETIME);
            }

            if (options.CacheStrucht)
            {
                SupportedPayloadTypes.Add(PayloadType.JSON);
            }
        }

        /// <summary>
        /// Every item in the batch gets the same sliceTimestamp; all work is synchronous and a
        /// completed task is returned.
        /// </summary>
        public Task WriteAsync(List<CnlDataItem> batch, DateTime sliceTimestamp)
        {
            if (!_options.Enable || batch == null || batch.Count == 0)
                return Task.CompletedTask;

            // Builds a new list, so the caller's batch is left unchanged while unsupported payload
            // types are dropped.
            batch = [.. batch.Where(x => SupportedPayloadTypes.Contains(x.Data.PayloadType))];

            // Cutoff for live entries: with CacheDurationSeconds = 60, anything stamped more than
            // 60 seconds before the current UTC time is expired.
            DateTime expireTime = DateTime.UtcNow.AddSeconds(-_options.CacheDurationSeconds);

            foreach (var item in batch)
            {
                // Readers must query with this same string, e.g. CnlNum 42 is stored and looked up
                // as "42".
                var key = item.CnlNum.ToString();
                // The list is created on first write even if the sample is then skipped as expired
                // or late.
                var list = _cache.GetOrAdd(key, _ => new LinkedList<CacheItem>());

                lock (list)
                {
                    // The timestamp is shared by the whole batch, so a slice already outside the
                    // window skips every item alike.
                    if (sliceTimestamp < expireTime)
                        continue;

                    if (_options.LateDataPolicy == LateDataPolicy.Discard)
                    {
                        // Strict comparison: a sample equal to the newest timestamp is still
                        // appended, so a channel can hold several samples at one time.
                        if (list.Last != null && sliceTimestamp < list.Last.Value.Timestamp)
                            continue;

                        list.AddLast(new CacheItem(item.Data, sliceTimestamp));
                    }
                    else
                    {
                        if (list.Last == null || sliceTimestamp >= list.Last.Value.Timestamp)
                        {
                            list.AddLast(new CacheItem(item.Data, sliceTimestamp));
                        }
                        else
                        {
                            // Walks back past every newer entry; with stored 10, 20, 30 and a new
                            // 25 the walk stops at 20 and the sample lands between 20 and 30.
                            // Equal timestamps stop the walk, so the new sample goes after
                            // existing ones with the same time.
                            var node = list.Last;
                            while (node != null && sliceTimestamp < node.Value.Timestamp)
                                node = node.Previous;

                            if (node == null)
                                list.AddFirst(new CacheItem(item.Data, sliceTimestamp));
                            else
                                list.AddAfter(node, new CacheItem(item.Data, sliceTimestamp));
                        }
                    }

                    // Prunes from the head because the list is ascending; only channels in this
                    // batch are pruned here, and reads apply their own cutoff to the rest.
                    while (list.First != null && list.First.Value.Timestamp < expireTime)
                        list.RemoveFirst();
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Copies the live samples, oldest first, into a new list while the lock is held; an
        /// unknown key yields an empty array.
        /// </summary>
        public IReadOnlyList<CnlData> GetChannelHistory(string cnlKey)
        {
            if (_cache.TryGetValue(cnlKey, out var list))
            {
                lock (list)
                {
                    var now = DateTime.UtcNow;
                    var minTime = now.AddSeconds(-_options.CacheDurationSeconds);
                    return list
                        .Where(x => x.Timestamp >= minTime)
                        .Select(x => x.Data)
                        .ToList();
                }
            }
            return Array.Empty<CnlData>();
        }
        /// <summary>
        /// Walks back from the newest entry to the first one inside the window; because the list is
        /// ascending, an expired newest entry means the whole list is expired and false is
        /// returned.
        /// </summary>
        public bool TryGetLatest(string cnlKey, out CnlData data)
        {
            data = null;
            if (_cache.TryGetValue(cnlKey, out var list))
            {
                lock (list)
                {
                    var now = DateTime.UtcNow;
                    var minTime = now.AddSeconds(-_options.CacheDurationSeconds);
                    var node = list.Last;
                    while (node != null && node.Value.Timestamp < minTime)
                        node = node.Previous;
                    if (node != null)
                    {
                        data = node.Value.Data;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Keys with no live sample are left out rather than mapped to null.
        /// </summary>
        public Dictionary<string, CnlData> GetLatestBatch(IEnumerable<string> cnlKeys)
        {
            var result = new Dictionary<string, CnlData>();
            foreach (var key in cnlKeys)
            {
                if (TryGetLatest(key, out var data))
                    result[key] = data;
            }
            return result;
        }

        /// <summary>
        /// Channels whose live history is empty are omitted, so callers must treat a missing key as
        /// no data.
        /// </summary>
        public Dictionary<string, IReadOnlyList<CnlData>> GetHistoryBatch(IEnumerable<string> cnlKeys)
        {
            var result = new Dictionary<string, IReadOnlyList<CnlData>>();
            foreach (var key in cnlKeys)
            {
                var history = GetChannelHistory(key);
                if (history.Count > 0)
                    result[key] = history;
            }
            return result;
        }

        public IReadOnlyList<(DateTime timestamp, CnlData data)> GetChannelHistoryWithTimestamp(string cnlKey)
        {
            if (_cache.TryGetValue(cnlKey, out var list))
            {
                lock (list)
                {
                    var now = DateTime.UtcNow;
                    var minTime = now.AddSeconds(-_options.CacheDurationSeconds);
                    return list
                        .Where(x => x.Timestamp >= minTime)
                        .Select(x => (x.Timestamp, x.Data))
                        .ToList();
                }
            }
            return Array.Empty<(DateTime timestamp, CnlData data)>();
        }

        public Dictionary<string, IReadOnlyList<(DateTime timestamp, CnlData data)>> GetHistoryBatchWithTimestamp(IEnumerable<string> cnlKeys)
        {
            var result = new Dictionary<string, IReadOnlyList<(DateTime timestamp, CnlData data)>>();
            foreach (var key in cnlKeys)
            {
                var history = GetChannelHistoryWithTimestamp(key);
                if (history.Count > 0)
                    result[key] = history;
            }
            return result;
        }
        /// <summary>
        /// 处理趋势数据查询请求，返回对齐的时间戳和各通道数据
        /// </summary>
        /// <param name="request">查询请求</param>
        /// <returns>趋势数据响应</returns>
        public async ValueTask<QueryTrendResponse> QueryTrend(QueryTrendRequest request)
        {
            // 1. 参数合法性校验
            if (request != null && request.Mode == QueryMode.RealtimeBuffer)
            {
                // Rewrites the caller's request object in place: buffer mode becomes a realtime
                // query over the whole retention window in milliseconds, e.g. 60 seconds gives a
                // Duration of 60000.
                request.Mode = QueryMode.Realtime;
                request.Duration = _options.CacheDurationSeconds * 1000;
            }

            if (request == null || request.Cnls == null || request.Cnls.Count == 0)
            {
                return new QueryTrendResponse
                {
                    Timestamp = new List<DateTime>(),
                    ResultSet = new Dictionary<string, List<double>>()
                };
            }

            // 2. 查询各通道历史数据（按时间戳和值）
            var channelHistory = GetHistoryBatchWithTimestamp(request.Cnls);

            // 3. 收集所有满足条件的时间戳
            var allTimestamps = new HashSet<DateTime>();
            // The time axis is the union of timestamps from all requested channels, so a channel
            // gets NaN at times where only other channels have samples.
            foreach (var points in channelHistory.Values)
            {
                foreach (var (ts, data) in points)
                {
                    // 根据模式过滤时间范围
                    if (request.Mode == QueryMode.Range)
                    {
                        // Both bounds are inclusive and optional; these filters only shape the
                        // time axis, and channel values are then looked up against it.
                        if (request.TimeStart.HasValue && ts < request.TimeStart.Value) continue;
                        if (request.TimeEnd.HasValue && ts > request.TimeEnd.Value) continue;
                    }
                    else if (request.Mode == QueryMode.Realtime)
                    {
                        if (request.Duration.HasValue)
                        {
                            // This cutoff applies on top of the cache's own retention cutoff, so a
                            // Duration longer than the window removes nothing more.
                            var minTime = DateTime.UtcNow.AddMilliseconds(-request.Duration.Value);
                            if (ts < minTime) continue;
                        }
                    }
                    allTimestamps.Add(ts);
                }
            }

            // 4. 排序（默认升序，更新至降序时在后面反转）
            var sortedTimestamps = allTimestamps.OrderBy(x => x).ToList();

            // 5. 构建结果集（对每个请求的通道，按排序后的时间戳取值，缺失则为 NaN）
            var resultSet = new Dictionary<string, List<double>>();
            // Iterates the requested channels rather than the found ones, so each requested
            // channel gets a list as long as the time axis.
            foreach (var cnl in request.Cnls)
            {
                // 获取该通道的数据时间戳映射
                if (!channelHistory.TryGetValue(cnl, out var channelPoints) || channelPoints.Count == 0)
                {
                    // 通道无数据，整行填充 NaN
                    resultSet[cnl] = Enumerable.Repeat(double.NaN, sortedTimestamps.Count).ToList();
                    continue;
                }

                // The write path can store two samples with the same timestamp; the later one is
                // used.
                var timeToData = channelPoints.GroupBy(p => p.timestamp).ToDictionary(g => g.Key, g => g.Last().data);
                var values = new List<double>(sortedTimestamps.Count);

                foreach (var ts in sortedTimestamps)
                {
                    // A sample whose data TryGetNumber rejects becomes NaN, the same as a missing
                    // sample.
                    if (timeToData.TryGetValue(ts, out var data) &&
                        CnlDataExtension.TryGetNumber(data, out double val))
                    {
                        values.Add(val);
                    }
                    else
                    {
                        values.Add(double.NaN);
                    }
                }
                resultSet[cnl] = values;
            }

            // 6. 根据请求的排序顺序调整（若要求降序，反转列表）
            if (request.Order == OrderType.Desc)
            {
                // Timestamps and every value list are reversed in place together, keeping index i
                // of each list on the same time.
                sortedTimestamps.Reverse();
                foreach (var kvp in resultSet)
                {
                    kvp.Value.Reverse();
                }
            }

            // 7. 返回包含时间戳和结果集的完整响应
            return new QueryTrendResponse
            {
                Timestamp = sortedTimestamps,
                ResultSet = resultSet
            };
        }
    }
}
