/*
 * Quartz job that makes sure minute and hour tables exist for every day from two days before to
 * two days after the current UTC time, logging any exception.
 */
using System;
using System.Threading.Tasks;
using Quartz;
using Bridavel.DatabaseSink.Entities;
using Bridavel.DatabaseSink.Extensions;
using Bridavel.DatabaseSink.Services;

namespace Bridavel.DatabaseSink.Jobs;

internal class EnsureTableCreatedJob : IJob
{
    private readonly SummaryRepository<MinuteSummary> _minuteRepo;
    private readonly SummaryRepository<HourSummary> _hourRepo;
    private readonly Scada.Log.ILog _log;

    public EnsureTableCreatedJob(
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
            // The window covers five calendar days: now on the 10th gives tables for the 8th
            // through the 12th. Errors while creating tables are logged inside the repository call
            // and are not thrown here.
            await _minuteRepo.TryCreateTablesForDatesAsync(DateTime.UtcNow.AddDays(-2), DateTime.UtcNow.AddDays(2));
            await _hourRepo.TryCreateTablesForDatesAsync(DateTime.UtcNow.AddDays(-2), DateTime.UtcNow.AddDays(2));
        }
        catch (Exception ex)
        {
            _log?.WriteError(
                $"[{nameof(HourSummaryJob)}][Hourly aggregation] Exception occurred: {ex}");
        }
    }
}
