/*
 * Hosts the sink: the constructor builds a child Autofac scope holding one WriteService, one
 * QueryService, one InfluxDB client, one Quartz scheduler and one of each job, then resolves the
 * services it forwards to. WriteAsync only queues points, and nothing reaches InfluxDB until
 * StartSchedulerAsync has created the database and started the scheduler. From then on the
 * once-a-second BatchWriteJob flushes the queue through the same WriteService. QueryStatistics
 * reads back through QueryService, and Dispose ends the scope and everything registered in it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Autofac;
using InfluxData.Net.Common.Enums;
using InfluxData.Net.InfluxDb;
using Scada.Data.Dto.DataQuery;
using Scada.Log;
using Scada.Server.Interfaces;
using Scada.Server.Models;
using Bridavel.InfluxDBSink.Infrastructure;
using Bridavel.InfluxDBSink.Interfaces;
using Bridavel.InfluxDBSink.Jobs;
using Bridavel.InfluxDBSink.Services;

namespace Bridavel.InfluxDBSink
{
    /// <summary>
    /// Implementation of the SCADA-Server current data sink
    /// Реализация приёмника текущих данных SCADA-Сервера
    /// </summary>
    public class InfluxDBSink : IInfluxDBSink, IDisposable
    {
        private readonly ILifetimeScope _scope;
        private readonly WriteService _writeService;
        private readonly SinkScheduler _scheduler;
        private readonly QueryService _queryService;
               
        public InfluxDBSink(ILifetimeScope rootScope, InfluxDBSinkOptions options, ILog log)
        {
            // Options and the log are not registered here, so they must already be resolvable from
            // the root scope; QueryService, WriteService and StartSchedulerAsync depend on them.
            _scope = rootScope.BeginLifetimeScope(builder =>
            {
                builder.RegisterType<WriteService>().SingleInstance();
                builder.RegisterType<QueryService>().SingleInstance();
                builder.Register(ctx =>
                {
                    // The job factory gets this child scope, so jobs resolve the same single
                    // WriteService that the sink writes into.
                    var scoped = ctx.Resolve<ILifetimeScope>();
                    var schedulerConfig = new System.Collections.Specialized.NameValueCollection
                    {
                        // 强制使用独立实例名，防止和可能存在的其他实例冲突
                        ["quartz.scheduler.instanceName"] = "InfluxDBSink_Scheduler" 
                    };
                    var factory = new Quartz.Impl.StdSchedulerFactory(schedulerConfig);
                    var scheduler = factory.GetScheduler().GetAwaiter().GetResult();
                    scheduler.JobFactory = new AutofacJobFactory(scoped, log);
                    return scheduler;
                }).SingleInstance();
                // One client per scope; a null user or password becomes an empty string.
                builder.Register(_ => new InfluxDbClient(options.Url, options?.User??"", options?.Password??"", InfluxDbVersion.v_1_3)).SingleInstance();
                builder.RegisterType<SinkScheduler>().SingleInstance();
                builder.RegisterType<BatchWriteJob>().SingleInstance();
                builder.RegisterType<CleanupJob>().SingleInstance();
            });
            _writeService = _scope.Resolve<WriteService>();
            _queryService = _scope.Resolve<QueryService>();
            _scheduler = _scope.Resolve<SinkScheduler>();
        }
        public async Task StartSchedulerAsync()
        {
            // InfluxDB refuses writes to a missing database; CREATE DATABASE keeps an existing one.
            var options = _scope.Resolve<InfluxDBSinkOptions>();
            await _scope.Resolve<InfluxDbClient>().Client.QueryAsync($"CREATE DATABASE \"{options.DbName}\"", options.DbName);
            // Jobs are scheduled only here, after the database exists, so no flush can run before
            // the CREATE DATABASE query completes.
            await _scheduler.StartAsync();
        }

        public async ValueTask<QuerySeriesResponse> QueryStatistics(QuerySeriesRequest request)
        {
            return await _queryService.QueryStatistics(request);
        }

        public void Dispose()
        {
            // Disposing the child scope stops the scheduler and lets WriteService write what is
            // still queued.
            _scope.Dispose();
        }

        /// <summary>
        /// Returns once the items are queued; the write itself happens in a later flush.
        /// </summary>
        public async Task WriteAsync(List<CnlDataItem> batch, DateTime sliceTimestamp)
        {
            await _writeService.WriteAsync(batch, sliceTimestamp);
        }
    }
}
