using Quartz;
using Scada.Log;
using System;
using System.Linq;
using System.Threading.Tasks;
using Bridavel.DatabaseSink.Entities;
using Bridavel.DatabaseSink.Extensions;
using Bridavel.DatabaseSink.Services;

namespace Bridavel.DatabaseSink.Jobs;

/// <summary>
/// Writes changed minute summaries from the cache to the database.
/// </summary>
internal class MinuteSummaryFlushJob : IJob
{
    private readonly SummaryRepository<MinuteSummary> _repository;
    private readonly ILog _log;
    private readonly MinuteSummaryCache _cache;

    private const int LastMinutes = 5;

    public MinuteSummaryFlushJob(SummaryRepository<MinuteSummary> repository, MinuteSummaryCache cache, ILog log)
    {
        _repository = repository;

        _cache = cache;
        _log = log;
    }

    public async Task Execute(IJobExecutionContext context)
    {
        var now = DateTime.UtcNow; // 统一使用 UTC 时间
        // The last five completed minutes; the current, still-open minute is left out. At 10:07:30
        // this gives 10:02 through 10:06.
        var minutesToFlush = Enumerable.Range(1, LastMinutes) // 保留最近五分钟的数据
            .Select(i => new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0, DateTimeKind.Utc)
                .AddMinutes(-i))
            .ToHashSet();

        var dirty = _cache.GetDirtySummaries(minutesToFlush);
        if (dirty.Count == 0)
            return;

        try
        {
            await _repository.InsertOrUpdateAsync(dirty);
            // Entries are marked clean only after a successful write, so failed ones are retried
            // on the next run; an entry updated during the write stays dirty for the next run.
            _cache.MarkClean(dirty);
        }
        catch (Exception ex)
        {
            _log?.Error($"[{nameof(MinuteSummaryFlushJob)}][Minute aggregation] Exception occurred", ex);
            // Not awaited; it tries to create any missing tables so the retry can succeed.
            _repository.TryCreateTablesForDatesAsync(1);
        }
    }
}
