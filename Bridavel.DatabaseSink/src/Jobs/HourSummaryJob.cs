/*
 * Quartz job that rolls minute summaries up into hour summaries for the current and previous hour.
 * For each hour it loads the minute rows in [hourStart, hourEnd), groups them by channel, merges
 * each group through SummaryExt.Aggregate and upserts the results. An in-memory map from hour and
 * channel to the newest LastUpdateTime lets it skip channels with no newer minute rows since the
 * last run on this instance. On failure it logs and starts a table-creation pass for a day either
 * side of today.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Quartz;
using FreeSql;
using Scada.Data.Models;
using Bridavel.DatabaseSink.Interfaces;
using Bridavel.DatabaseSink.Entities;
using Bridavel.DatabaseSink.Extensions;
using Bridavel.DatabaseSink.Services;

namespace Bridavel.DatabaseSink.Jobs;

internal class HourSummaryJob : IJob
{
    private readonly SummaryRepository<MinuteSummary> _minuteRepo;
    private readonly SummaryRepository<HourSummary> _hourRepo;
    private readonly Scada.Log.ILog _log;
    /// <summary>
    /// Entries are only added or overwritten, never removed, so the map grows by one per hour and
    /// channel processed.
    /// </summary>
    private readonly Dictionary<(DateTime hourStart, string cnl), DateTime> hourAggCache = new();

    public HourSummaryJob(
        SummaryRepository<MinuteSummary> minuteRepo,
        SummaryRepository<HourSummary> hourRepo,
        Scada.Log.ILog logger)
    {
        _minuteRepo = minuteRepo;
        _hourRepo = hourRepo;
        _log = logger;
    }

    public async Task Execute(IJobExecutionContext context)
    {
        try
        {
            await AggregateHourAsync();
        }
        catch (Exception ex)
        {
            _log?.Error($"[{nameof(HourSummaryJob)}][Hourly aggregation] Exception occurred", ex);
            _hourRepo.TryCreateTablesForDatesAsync(1);
        }
    }

    private async Task AggregateHourAsync()
    {
        var now = DateTime.UtcNow;

        // 构造当前小时和上一个小时的键
        var currentHourKey = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0, DateTimeKind.Local);
        var previousHourKey = currentHourKey.AddHours(-1);

        // The previous hour is redone so that minutes flushed after its end still reach its
        // summary.
        var hoursToProcess = new[] { previousHourKey, currentHourKey };

        foreach (var hourStart in hoursToProcess)
        {
            var hourEnd = hourStart.AddHours(1);

            var minutes = await _minuteRepo.QueryAsync(x => x.Ts >= hourStart && x.Ts < hourEnd);

            var grouped = new List<HourSummary>();
            foreach (var group in minutes.GroupBy(m => m.CnlNum))
            {
                var cnl = group.Key;
                var lastUpdateTime = group.Max(x => x.LastUpdateTime);

                var cacheKey = (hourStart, cnl);
                // A channel is re-aggregated only when a minute row is newer than the last one
                // seen. With 10:05 cached, a max of 10:05 is skipped, while 10:06 recomputes the
                // whole hour from all its minutes.
                if (hourAggCache.TryGetValue(cacheKey, out var cachedTime) && lastUpdateTime <= cachedTime)
                    continue;

                grouped.Add(SummaryExt.Aggregate<MinuteSummary, HourSummary>(group, hourStart));
                hourAggCache[cacheKey] = lastUpdateTime;
            }

            if (grouped.Count > 0)
                await _hourRepo.InsertOrUpdateAsync(grouped);
        }
    }
}
