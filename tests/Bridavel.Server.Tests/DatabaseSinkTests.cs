/*
 * Tests the database sink on SQLite under the server's data directory. Its jobs run on a Quartz
 * scheduler named "DatabaseSink_Scheduler", which RunJob looks up by name and fires on demand,
 * waiting on a job listener, while SchedulerShutDown polls until a disposed sink's scheduler is
 * gone so the next sink can create one with the same name. The tests cover minute and hour figures
 * and row cleanup, a stored minute that keeps counting across a cache cleanup and a restart under
 * a zone ahead of UTC, and MinuteSummaryCache's dirty tracking and hour merge.
 */
using Autofac;
using Bridavel.DatabaseSink.Entities;
using Bridavel.DatabaseSink.Extensions;
using Bridavel.DatabaseSink.Infrastructure;
using Bridavel.DatabaseSink.Services;
using FreeSql;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Matchers;
using Quartz.Listener;
using Scada.Data.Dto.DataQuery;
using Scada.Log;
using Scada.Server.DataStorage;
using static Bridavel.Server.Tests.TestData;

namespace Bridavel.Server.Tests;

/// <summary>
/// Runs alone: the sinks share one scheduler name, and a test sets the process's time zone.
/// </summary>
[CollectionDefinition(nameof(DatabaseSinkTests), DisableParallelization = true)]
[Collection(nameof(DatabaseSinkTests))]
public class DatabaseSinkTests
{
    /// <summary>
    /// Job listener that completes its TaskCompletionSource once the watched job has run;
    /// TrySetResult keeps a second run from throwing.
    /// </summary>
    private class Done : JobListenerSupport
    {
        public TaskCompletionSource Task { get; } = new();
        public override string Name { get; } = Guid.NewGuid().ToString();

        public override Task JobWasExecuted(IJobExecutionContext context, JobExecutionException jobException,
            CancellationToken cancellationToken = default)
        {
            Task.TrySetResult();
            // Fully qualified because the Task property hides the Task type inside this class.
            return System.Threading.Tasks.Task.CompletedTask;
        }
    }

    /// <summary>
    /// Fires a job of the started sink's scheduler now and waits until it has run.
    /// </summary>
    private static async Task RunJob(string name)
    {
        // The sink must already have started its scheduler; its jobs live in group "DbSink".
        var scheduler = await new StdSchedulerFactory().GetScheduler("DatabaseSink_Scheduler");
        var key = new JobKey(name, "DbSink");
        var done = new Done();
        // The listener is added before the trigger so the completion cannot be missed, and the
        // matcher limits it to this job.
        scheduler.ListenerManager.AddJobListener(done, KeyMatcher<JobKey>.KeyEquals(key));
        await scheduler.TriggerJob(key);
        // Throws a TimeoutException after 30 seconds instead of hanging the test run.
        await done.Task.Task.WaitAsync(TimeSpan.FromSeconds(30));
    }

    /// <summary>
    /// Waits until the scheduler of a disposed sink has finished shutting down in the background.
    /// </summary>
    private static async Task SchedulerShutDown()
    {
        // GetScheduler returns null once no scheduler of that name is registered any more.
        while (await new StdSchedulerFactory().GetScheduler("DatabaseSink_Scheduler") != null)
            await Task.Delay(10);
    }

    [Fact]
    public async Task Jobs_StoreMinuteAndHourFigures_QueriesReadThem_CleanupDropsOldRows()
    {
        var dirs = TempDirs();
        using var root = ServerContainer(dirs);
        var log = root.Resolve<ILog>();
        var options = new DatabaseSinkOptions { DbType = DatabaseType.SQLite, ProjectName = "prj", RetentionDays = 2 };
        // Opens the sink's minute file, named from ProjectName "prj"; auto-sync creates the table
        // so the old rows below can be inserted.
        using var minuteDb = new FreeSqlBuilder().UseConnectionString(DataType.Sqlite,
            $"Data Source={Path.Combine(dirs.DataDir, "prj_MinuteSummary.db")}").UseAutoSyncStructure(true).Build();
        // A whole minute two minutes back, so both writes fall in the same minute row.
        var t = Unit.Minute.Truncate(DateTime.UtcNow.AddMinutes(-2));

        using (var sink = new DatabaseSink.DatabaseSink(root, options, log))
        {
            await sink.StartSchedulerAsync();
            await sink.WriteAsync([Item(101, 1.0), Item(102, "text")], t);
            await sink.WriteAsync([Item(101, 3.0)], t.AddSeconds(1));
            // Rows 3 days and 1 day old; with RetentionDays 2 the cleanup job should leave only
            // the 1-day one, which the last assertion counts.
            foreach (int age in new[] { 3, 1 })
                minuteDb.Insert(new MinuteSummary { CnlNum = "101", Ts = DateTime.UtcNow.AddDays(-age) }).ExecuteAffrows();

            await RunJob("MinuteSummaryFlushJob");
            await RunJob("HourSummaryJob");
            await RunJob("DatabaseCleanupJob");
        }

        // a new sink, with nothing cached, reads what the jobs stored
        using var reader = new DatabaseSink.DatabaseSink(root, options, log);
        var minutes = await reader.QueryStatistics(new()
        {
            Cnls = ["101.AVG", "101", "102.CNT"], Mode = QueryMode.Slide, Duration = 10
        });
        int slot = minutes.Timestamp.IndexOf(Unit.Minute.Truncate(t));
        // The minute holds 1.0 and 3.0, so AVG is 2, and the bare channel "101" reads the same
        // value.
        Assert.Equal(2, minutes.ResultSet["101.AVG"][slot]);
        Assert.Equal(2, minutes.ResultSet["101"][slot]);
        // Channel 102 only had text, so its count is NaN rather than 0.
        Assert.True(double.IsNaN(minutes.ResultSet["102.CNT"][slot]));
        var hours = await reader.QueryCalculation(new()
        {
            Cnls = ["101.MAX", "101.SUM", "101.CNT"], Mode = QueryMode.Slide, Duration = 2, DurationUnit = Unit.Hour, Unit = Unit.Hour
        });
        // From 1.0 and 3.0: MAX 3, SUM 1+3 = 4, CNT 2.
        Assert.Equal([3.0, 4.0, 2.0], hours.ResultSet.Values);
        // an hour row counts in the day holding it
        var days = await reader.QueryStatistics(new()
        {
            Cnls = ["101.SUM"], Mode = QueryMode.Slide, Duration = 1, DurationUnit = Unit.Day, WindowUnit = Unit.Day
        });
        Assert.Equal(4, days.ResultSet["101.SUM"][days.Timestamp.IndexOf(Unit.Day.Truncate(t))]);

        // Of the rows older than an hour, only the 1-day-old insert survives the cleanup.
        Assert.Equal(1, minuteDb.Select<MinuteSummary>().Where(x => x.Ts < t.AddHours(-1)).Count());
    }

    [Fact]
    public async Task StoredMinute_KeepsCounting_AfterCacheCleanupAndRestart_InZoneAheadOfUtc()
    {
        var dirs = TempDirs();
        using var root = ServerContainer(dirs);
        var log = root.Resolve<ILog>();
        var options = new DatabaseSinkOptions { DbType = DatabaseType.SQLite, ProjectName = "prj", RetentionDays = 2 };
        var t = Unit.Minute.Truncate(DateTime.UtcNow.AddMinutes(-2));
        string tz = Environment.GetEnvironmentVariable("TZ");
        // Asia/Tokyo is UTC+9; ClearCachedData makes TimeZoneInfo.Local read the new TZ, and the
        // finally block restores both.
        Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
        TimeZoneInfo.ClearCachedData();
        try
        {
            // Waits for the previous test's scheduler of the same name to finish shutting down.
            await SchedulerShutDown();
            using (var sink = new DatabaseSink.DatabaseSink(root, options, log))
            {
                await sink.StartSchedulerAsync();
                await sink.WriteAsync([Item(101, 1.0)], t);
                await RunJob("MinuteSummaryFlushJob");
                // After the cache cleanup, the second flush of the same minute must add to the
                // stored row, and the restarted sink below must do so again.
                await RunJob("CacheCleanupJob");
                await sink.WriteAsync([Item(101, 2.0)], t);
                await RunJob("MinuteSummaryFlushJob");
            }
            await SchedulerShutDown();
            using (var sink = new DatabaseSink.DatabaseSink(root, options, log))
            {
                await sink.StartSchedulerAsync();
                await sink.WriteAsync([Item(101, 3.0)], t);
                await RunJob("MinuteSummaryFlushJob");
            }
        }
        finally
        {
            Environment.SetEnvironmentVariable("TZ", tz);
            TimeZoneInfo.ClearCachedData();
        }

        using var minuteDb = new FreeSqlBuilder().UseConnectionString(DataType.Sqlite,
            $"Data Source={Path.Combine(dirs.DataDir, "prj_MinuteSummary.db")}").Build();
        // All three writes to the one minute are counted in a single row.
        Assert.Equal(3, minuteDb.Select<MinuteSummary>().Where(x => x.CnlNum == "101").First().Cnt);
    }

    [Fact]
    public void MinuteCache_KeepsUpdatesMadeDuringAFlush_AndMergesIntoPooledFigures()
    {
        var cache = new MinuteSummaryCache();
        var t = new DateTime(2025, 1, 1, 10, 0, 0, DateTimeKind.Utc);
        cache.AddOrUpdate(Item(101, 1.0), t);
        // The returned summaries keep Cnt 1 even after the later update, and MarkClean leaves the
        // cache's newer figure dirty with Cnt 2.
        var written = cache.GetDirtySummaries([t]);
        cache.AddOrUpdate(Item(101, 3.0), t); // arrives while the flush writes
        cache.MarkClean(written);
        Assert.Equal(1, Assert.Single(written).Cnt);
        Assert.Equal(2, Assert.Single(cache.GetDirtySummaries([t])).Cnt);

        cache.AddOrUpdate(Item(101, 5.0), t.AddMinutes(1));
        cache.AddOrUpdate(Item(101, 7.0), t.AddMinutes(1));
        // Pools minute t (1, 3) and minute t+1 (5, 7): mean 4, squared deviations 9+1+1+9 = 20, so
        // Var 20/4 = 5 and Std √5, while S2s is 1+9+25+49 = 84.
        var hour = cache.GetPendingSummaries().Aggregate(t);
        Assert.Equal([5.0, 84.0], [hour.Var, hour.S2s]);
        Assert.Equal(Math.Sqrt(5), hour.Std, 12);
    }
}
