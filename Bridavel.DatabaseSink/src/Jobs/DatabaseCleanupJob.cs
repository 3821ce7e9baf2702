/*
 * Quartz job that deletes minute and hour summary rows whose Ts is older than the retention
 * period, counted back from local now. Minutes are deleted before hours. Any exception is
 * swallowed, so a failed minute delete also skips the hour delete.
 */
using System;
using System.Threading.Tasks;
using Quartz;
using FreeSql;
using Bridavel.DatabaseSink.Interfaces;
using System.Collections.Concurrent;
using System.Linq;
using Bridavel.DatabaseSink.Entities;
using Bridavel.DatabaseSink.Extensions;
using Bridavel.DatabaseSink.Infrastructure;
using Bridavel.DatabaseSink.Services;

namespace Bridavel.DatabaseSink.Jobs;

internal class DatabaseCleanupJob : IJob
{
    private readonly SummaryRepository<MinuteSummary> _minuteRepo;
    private readonly SummaryRepository<HourSummary> _hourRepo;

    private readonly DatabaseSinkOptions _opt;

    public DatabaseCleanupJob(
        SummaryRepository<MinuteSummary> minuteRepo,
        SummaryRepository<HourSummary> hourRepo,
        DatabaseSinkOptions opt
    )
    {
        _minuteRepo = minuteRepo;
        _hourRepo = hourRepo;
        _opt = opt;
    }

    public async Task Execute(IJobExecutionContext context)
    {
        try
        {
            // A RetentionDays of zero or less is raised to 1, so a run never deletes rows from the
            // last day. For example, 0 gives a cutoff of now minus one day.
            var retentionDays = Math.Max(1, _opt.RetentionDays);
            var date = DateTime.Now.AddDays(-retentionDays);

            await _minuteRepo.DeleteAsync(x => x.Ts < date);

            await _hourRepo.DeleteAsync(x => x.Ts < date);
        }
        catch (Exception)
        {
        }
    }
}
