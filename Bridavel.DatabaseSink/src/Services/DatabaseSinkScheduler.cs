/*
 * Registers the five sink jobs in the "DbSink" group on the injected Quartz scheduler, then starts
 * it. Cron jobs run at fixed seconds so they do not overlap: flush at 10 and 40 past each minute,
 * hour summary at 20, cache cleanup at 50, and the table check at the top of each hour. Database
 * cleanup uses a simple repeating trigger. StartAsync should run once, as Quartz rejects a second
 * job with the same name and group.
 */
using Quartz;
using System;
using System.Threading.Tasks;
using Bridavel.DatabaseSink.Jobs;

namespace Bridavel.DatabaseSink.Services;

public class DatabaseSinkScheduler : IDisposable
{
    IScheduler? _scheduler;
    public DatabaseSinkScheduler(IScheduler scheduler)
    {
        _scheduler = scheduler;
    }
    public async Task StartAsync()
    {
        // Quartz cron fields start with seconds, so this fires at second 10 and second 40 of every
        // minute.
        await RegisterJob<MinuteSummaryFlushJob>("MinuteSummaryFlushJob", "10,40 * * * * ?");
        await RegisterJob<HourSummaryJob>("HourSummaryJob", "20 * * * * ?");
        await RegisterJob<CacheCleanupJob>("CacheCleanupJob", "50 * * * * ?");

        // First run one minute after start, then every 12 hours indefinitely.
        await RegisterJob<DatabaseCleanupJob>("DatabaseCleanupJob", TimeSpan.FromMinutes(1), TimeSpan.FromHours(12));
        await RegisterJob<EnsureTableCreatedJob>("EnsureTableCreatedJob", "0 0 * * * ?"); // 每整点执行
        await _scheduler.Start();
    }

    /// <summary>把 Job 与其 Cron 表达式注册进调度器</summary>
    private async Task RegisterJob<TJob>(string jobName, string cronExpr) where TJob : IJob
    {
        // Trigger names derive from the job name, so each job has exactly one trigger.
        string triggerName = $"{jobName}Trigger";
        // 定义和构建 Job
        var job = JobBuilder.Create<TJob>()
            .WithIdentity(jobName, "DbSink")
            .Build();
        // 定义和构建 Trigger（用 Cron 表达式）
        var trigger = TriggerBuilder.Create()
          .WithIdentity(triggerName, "DbSink")
          .WithCronSchedule(cronExpr)
          .Build();
        // 告知调度器，将这个任务和触发器添加进去
        await _scheduler.ScheduleJob(job, trigger);
    }

    private async Task RegisterJob<TJob>(string jobName, TimeSpan delay, TimeSpan interval) where TJob : IJob
    {
        string triggerName = $"{jobName}Trigger";
        var job = JobBuilder.Create<TJob>()
            .WithIdentity(jobName, "DbSink")
            .Build();
        var trigger = TriggerBuilder.Create()
            .WithIdentity(triggerName, "DbSink")
            .StartAt(DateTimeOffset.Now.Add(delay))
            .WithSimpleSchedule(x => x
            .WithInterval(interval).RepeatForever())
            .Build();
        await _scheduler.ScheduleJob(job, trigger);
    }

    public void Dispose()
    {
        // The shutdown task is not awaited and, with the default arguments, does not wait for
        // running jobs.
        _scheduler?.Shutdown();
    }
}
