/*
 * Builds a child Autofac scope that owns the sink's services and exposes write, query and start
 * operations over them. Incoming channel values are cut to their UTC minute and merged into the
 * scope's single minute summary cache. Quartz jobs registered in the same scope are created by the
 * Autofac job factory, so they resolve from this scope. StartSchedulerAsync must run before any
 * job fires: it creates tables around today and reloads recent minute summaries into the cache,
 * then starts the scheduler. Queries go straight to the query service.
 */
using Autofac;
using Quartz;
using Quartz.Spi;
using Scada.Log;
using Scada.Server.Interfaces;
using Scada.Server.Models;
using System.Collections.Specialized;
using Bridavel.DatabaseSink.Entities;
using Bridavel.DatabaseSink.Extensions;
using Bridavel.DatabaseSink.Infrastructure;
using Bridavel.DatabaseSink.Interfaces;
using Bridavel.DatabaseSink.Jobs;
using Bridavel.DatabaseSink.Services;

namespace Bridavel.DatabaseSink;

/// <summary>
/// Aggregates current channel data into summaries and stores them in a database.
/// 将当前通道数据聚合为汇总并存入数据库。
/// </summary>
public class DatabaseSink : IDatabaseSink, ICurrentDataSink, IDisposable
{
    private readonly ILog _log;
    /// <summary>
    /// Passed to PreloadRecentSummariesAsync at start-up; with 10 at 12:30 UTC the cutoff is 12:20
    /// UTC.
    /// </summary>
    const int preloadMinutes = 10;//预加载10分钟数据
    ILifetimeScope? _scope;
    readonly MinuteSummaryCache _cache;
    readonly DatabaseSinkScheduler _scheduler;
    readonly SummaryRepository<MinuteSummary> _minRepo;
    readonly SummaryRepository<HourSummary> _hourRepo;
    readonly QueryServices _queryServices;
    public DatabaseSink(ILifetimeScope rootScope, DatabaseSinkOptions options, ILog log)
    {
        this._log = log;
        // SingleInstance registrations made in this child scope are shared within it, so the
        // cache, scheduler, repositories and query service here are the ones every job resolved
        // from this scope sees.
        _scope = rootScope.BeginLifetimeScope(builder =>
        {
            builder.RegisterInstance(options);
            builder.RegisterType<FreeSqlManager>();
            builder.RegisterType<QueryServices>().SingleInstance();
            builder.RegisterType<MinuteSummaryCache>().SingleInstance();
            builder.RegisterType<DatabaseSinkScheduler>().SingleInstance();

            // Resolving IFreeSqlManager gives one shared manager and so one lazily built set of
            // connections; the plain FreeSqlManager registration above yields a new instance on
            // each resolve.
            builder.RegisterType<FreeSqlManager>().As<IFreeSqlManager>().SingleInstance();
            //仓储服务
            builder.RegisterGeneric(typeof(SummaryRepository<>)).AsSelf().SingleInstance();
            builder.Register(ctx =>
            {
                // The scope resolving this registration, which is this child scope, so jobs built
                // by the factory get this sink's singletons.
                var scope = ctx.Resolve<ILifetimeScope>();

                var props = new NameValueCollection
                {
                    ["quartz.scheduler.instanceName"] = "DatabaseSink_Scheduler"
                };

                var factory = new Quartz.Impl.StdSchedulerFactory(props);
                // Autofac delegates are synchronous, so the async Quartz call is blocked on here;
                // it runs once because the registration is SingleInstance.
                var sched = factory.GetScheduler().GetAwaiter().GetResult();

                // ★ 用素工作创建器覆盖默认实现 ★
                sched.JobFactory = new AutofacJobFactory(scope, log);
                return sched;
            }).SingleInstance();

            // 调度任务
            builder.RegisterType<CacheCleanupJob>();
            builder.RegisterType<DatabaseCleanupJob>();
            builder.RegisterType<MinuteSummaryFlushJob>();
            builder.RegisterType<HourSummaryJob>();
            builder.RegisterType<EnsureTableCreatedJob>();
        });
        // Resolving the scheduler here builds the Quartz instance but does not start it; that
        // waits for StartSchedulerAsync.
        _minRepo = this._scope.Resolve<SummaryRepository<MinuteSummary>>();
        _hourRepo = this._scope.Resolve<SummaryRepository<HourSummary>>();
        _scheduler = this._scope.Resolve<DatabaseSinkScheduler>();
        _cache = this._scope.Resolve<MinuteSummaryCache>();
        _queryServices = this._scope.Resolve<QueryServices>();
    }
    /// <summary>
    /// 启动调度器
    /// </summary>
    /// <returns></returns>
    public async Task StartSchedulerAsync()
    {
        try
        {
            // Tables are created for every date from two days back to two days ahead in UTC, so
            // writes near midnight already have a table.
            await _minRepo.TryCreateTablesForDatesAsync(DateTime.UtcNow.AddDays(-2), DateTime.UtcNow.AddDays(2));
            await _hourRepo.TryCreateTablesForDatesAsync(DateTime.UtcNow.AddDays(-2), DateTime.UtcNow.AddDays(2));
            // Shares the try block, so a table creation failure also skips the preload.
            await PreloadRecentSummariesAsync(preloadMinutes);
        }
        catch (Exception ex)
        {
            // The failure is only logged; the scheduler still starts below.
            _log.WriteError("Failed to preload recent summaries for scheduled tasks.", ex);
        }
        await _scheduler.StartAsync();
    }

    /// <summary>
    /// 查询数据
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    public async ValueTask<Scada.Data.Dto.DataQuery.QueryStatisticsResponse> QueryStatistics(Scada.Data.Dto.DataQuery.QueryStatisticsRequest request) =>
      await _queryServices.QueryStatistics(request);

    /// <summary>
    /// 计算指定时间间隔内符合条件的数据总数。
    /// </summary>
    public async ValueTask<Scada.Data.Dto.DataQuery.QueryCalculateResponse> QueryCalculation(Scada.Data.Dto.DataQuery.QueryCalculateRequest request) =>
        await _queryServices.QueryCalculation(request);
    /// <summary>
    /// Always returns a completed task; all work is an in-memory merge into the cache.
    /// </summary>
    public Task WriteAsync(
        List<CnlDataItem> batch, DateTime time)
    {
        // Drops seconds and below and marks the result UTC whatever the input kind, e.g.
        // 12:34:56.789 becomes 12:34:00, so all points of one minute share one cache key.
        DateTime tsMin = new DateTime(
            time.Year, time.Month, time.Day, time.Hour, time.Minute, 0, DateTimeKind.Utc);
        // Non-numeric items are skipped inside the cache.
        foreach (var pt in batch) _cache.AddOrUpdate(pt, tsMin);
        return Task.CompletedTask;
    }
    /// <summary>
    /// 预加载近期数据，>current-minutes
    /// </summary>
    /// <param name="preloadMinutes"></param>
    /// <returns></returns>
    public async Task PreloadRecentSummariesAsync(int preloadMinutes)
    {
        // UTC, like the minute timestamps it is compared with.
        DateTime now = DateTime.UtcNow;
        var end = now.AddMinutes(-preloadMinutes);
        // The cutoff is now minus the given minutes.
        var recentlyMin = await _minRepo.GetRecentAsync(end);
        // Put clears IsDirty, so preloaded rows are not written back until a new value merges into
        // them; it replaces any cache entry with the same channel and minute.
        recentlyMin.ForEach(_cache.Put);
    }

    /// <summary>
    /// Disposing only shuts down the scheduler; the call is not awaited and does not wait for
    /// running jobs.
    /// </summary>
    public void Dispose()
    {
        _scheduler.Dispose();
    }
  
}
