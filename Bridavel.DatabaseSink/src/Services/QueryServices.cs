/*
 * Answers channel queries from minute or hour summaries. It reads stored records from the
 * repository that matches the request's unit, and for minute queries it also adds summaries still
 * pending in the minute cache. QueryStatistics puts the records into the request's time segments,
 * aggregates each channel-and-segment bucket, and builds one series per requested channel that
 * lines up with the timestamps. It then applies the requested order and limit. QueryCalculation
 * folds all records of a channel in the range into a single value. Missing data comes back as NaN.
 */
using System.Linq;
using MoreLinq;
using Scada.Data.Dto.DataQuery;
using Scada.Data.Models;
using Bridavel.DatabaseSink.Entities;
using Bridavel.DatabaseSink.Extensions;

namespace Bridavel.DatabaseSink.Services;

internal class QueryServices
{
    private SummaryRepository<MinuteSummary> _minuteRepo;
    private SummaryRepository<HourSummary> _hourRepo;
    private MinuteSummaryCache _minuteCache;
    /// <summary>
    /// NaN marks a channel or segment with no records, so a gap can't be mistaken for a real zero.
    /// </summary>
    private readonly double empty;

    public QueryServices(SummaryRepository<MinuteSummary> minuteRepo, SummaryRepository<HourSummary> hourRepo,
        MinuteSummaryCache minuteCache)
    {
        _minuteRepo = minuteRepo;
        _hourRepo = hourRepo;
        _minuteCache = minuteCache;
        empty = double.NaN;
    }

    /// <summary>
    /// 查询统计数据
    /// </summary>
    public async ValueTask<QueryStatisticsResponse> QueryStatistics(QueryStatisticsRequest request)
    {
        var now = DateTime.UtcNow;
        var (range, rangeSegments) = request.GetRange(now);
        var codes = request.GetCnlCodes();

        IEnumerable<SummaryBase> dataSet;
        if (request.WindowUnit == Unit.Minute)
        {
            dataSet = await _minuteRepo.QueryByRangeAsync(range, codes);
        }
        else
        {
            dataSet = await _hourRepo.QueryByRangeAsync(range, codes);
        }

        var historyList = dataSet.ToList();
        if (request.WindowUnit == Unit.Minute)
        {
            // The cache filter uses the same channel codes and the same half-open window
            // [StartTime, EndTime) as the repository query, so both sources cover the same span.
            var pendingMinutes = _minuteCache.GetPendingSummaries(x => codes.Contains(x.CnlNum)
                                                                        && x.Ts < range.EndTime
                                                                        && x.Ts >= range.StartTime);

            historyList.AddRange(pendingMinutes);
        }

        var response = new QueryStatisticsResponse();
        response.Timestamp = rangeSegments.Select(x => x.StartTime).ToList();

        // A (channel id, segment) key missing from this map becomes NaN in the loop below.
        var cachedMap = MapToCache(historyList, rangeSegments);

        foreach (string cnl in request.Cnls)
        {
            var (id, statType) = cnl.GetChannelParts();
            // Values are added in segment order, so index i of each series matches Timestamp[i].
            var dataList = response.ResultSet[cnl] = new List<double>();
            foreach (var rangeSegment in rangeSegments)
            {
                if (cachedMap.TryGetValue((id, rangeSegment), out var summary))
                {
                    dataList.Add(summary[statType]);
                }
                else
                {
                    dataList.Add(empty);
                }
            }
        }

        if (request.Order == OrderType.Desc)
        {
            // Timestamps and every series are reversed together, which keeps them index-aligned.
            response?.Timestamp?.Reverse();
            if (response != null)
                response.ResultSet?.ForEach(x => { x.Value?.Reverse(); });
        }

        if (request.Limit.HasValue)
        {
            // A limit of zero or less is ignored and every segment is returned; otherwise
            // timestamps and all series are trimmed to the same count.
            if (request.Limit.Value > 0)
            {
                var limit = request.Limit.Value;
                if (response != null)
                    response.Timestamp?.TrimToCount(limit);
                if (response != null)
                    response.ResultSet?.ForEach(x =>
                    {
                        x.Value?.TrimToCount(limit);
                    });
            }
        }

        return response;
    }

    /// <summary>
    /// Groups records by channel code and the segment that contains their timestamp. It then
    /// collapses each group with Aggregate, stamped with the segment's start time. Records that
    /// fall outside every segment are dropped.
    /// </summary>
    private Dictionary<(string, TimeRange), SummaryBase> MapToCache(
        IEnumerable<SummaryBase> dataSet,
        SortedSet<TimeRange> segments)
    {
        var result = new Dictionary<(string, TimeRange), List<SummaryBase>>();

        foreach (var item in dataSet)
        {
            if (TryGetMatchingSegment(segments, item.Ts, out var matchingSegment))
            {
                var key = (item.CnlNum, matchingSegment);
                if (result.TryGetValue(key, out var list))
                {
                    list.Add(item);
                }
                else if (item is MinuteSummary || item is HourSummary)
                {
                    result[key] = new List<SummaryBase> {item};
                }
            }
        }


        return result.ToDictionary(
            x => x.Key,
            x => x.Value.Aggregate(x.Key.Item2.StartTime));
    }

    /// <summary>
    /// GetViewBetween narrows the sorted set to candidates near targetTime by the set's comparer.
    /// Each candidate is then checked explicitly, and the first segment that contains the time
    /// wins.
    /// </summary>
    private static bool TryGetMatchingSegment(SortedSet<TimeRange> segments, DateTime targetTime, out TimeRange result)
    {
        foreach (TimeRange r in segments.GetViewBetween(new TimeRange(targetTime, DateTime.MinValue, false),
                     new TimeRange(targetTime, DateTime.MaxValue, false)))
        {
            // Segments are half-open: with 10:00–10:05 and 10:05–10:10, a record at 10:05 belongs
            // to the second segment.
            if (r.StartTime <= targetTime && r.EndTime > targetTime)
            {
                result = r;
                return true;
            }
        }

        result = default;
        return false;
    }


    /// <summary>
    /// 查询测量值
    /// </summary>
    public async ValueTask<QueryCalculateResponse> QueryCalculation(QueryCalculateRequest request)
    {
        var now = DateTime.UtcNow;
        TimeRange range = request.GetRange(now);
        var codes = request.GetCnlCodes();
        List<SummaryBase> dataSet;
        if (request.Unit == Unit.Minute)
        {
            var minutes = await _minuteRepo.QueryByRangeAsync(range, codes);
            // Records are cast to the base type so pending minute summaries can be appended to the
            // same list.
            dataSet = minutes.Cast<SummaryBase>().ToList();
        }
        else
        {
            var hours = await _hourRepo.QueryByRangeAsync(range, codes);
            dataSet = hours.Cast<SummaryBase>().ToList();
        }


        if (request.Unit == Unit.Minute)
        {
            var pendingMinutes = _minuteCache.GetPendingSummaries(x => codes.Contains(x.CnlNum)
                                                                      && x.Ts < range.EndTime
                                                                      && x.Ts >= range.StartTime);

            dataSet.AddRange(pendingMinutes);
        }

        // Groups all records per channel over the whole range and aggregates each group with
        // default(DateTime), since there is no segment start to stamp it with.
        var cachedMap = dataSet.ToLookup(x => x.CnlNum)
            .ToDictionary(x => x.Key, x => x.Aggregate(default(DateTime)));
        var response = new QueryCalculateResponse();
        foreach (string cnl in request.Cnls)
        {
            var (id, statType) = cnl.GetChannelParts();
            if (cachedMap.TryGetValue(id, out var summary))
            {
                response.ResultSet[cnl] = summary[statType];
            }
            else
            {
                // A channel with no records in the range gets NaN.
                response.ResultSet[cnl] = empty;
            }
        }

        return response;
    }
}
