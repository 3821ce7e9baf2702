/*
 * Quartz job that calls the minute cache's RemoveOldClean with a cutoff five minutes before the
 * current UTC time, discarding any exception.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Quartz;
using Bridavel.DatabaseSink.Services;

namespace Bridavel.DatabaseSink.Jobs;

public class CacheCleanupJob : IJob
{
    private readonly MinuteSummaryCache _cache;

    public CacheCleanupJob(MinuteSummaryCache cache)
    {
        _cache = cache;
    }

    public async Task Execute(IJobExecutionContext context)
    {
        try
        {
            var now = DateTime.UtcNow;
            _cache.RemoveOldClean(now.AddMinutes(-5));
        }
        catch (Exception ex)
        {
        }
    }
}
