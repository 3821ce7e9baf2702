/*
 * Wraps the Quartz scheduler built for this sink: StartAsync schedules the cleanup and batch-write
 * jobs in the "InfluxDBSink" group and then starts the scheduler, and Dispose shuts it down.
 */
using Quartz;
using Quartz.Spi;
using Scada.Log;
using System;
using System.IO;
using System.Threading.Tasks;
using Bridavel.InfluxDBSink.Infrastructure;
using Bridavel.InfluxDBSink.Jobs;

namespace Bridavel.InfluxDBSink.Services
{
    internal class SinkScheduler:IDisposable
    {
        IScheduler _scheduler;

        public SinkScheduler( IScheduler scheduler)
        {
            _scheduler = scheduler;
        }

        public async Task StartAsync()
        {
            // 启动定时清理任务
            await RegisterJob<CleanupJob>("CleanupJob", System.TimeSpan.FromMinutes(1), System.TimeSpan.FromHours(12));
            // Batch writes start one second after startup and repeat every second; cleanup first
            // runs after one minute and then every twelve hours.
            await RegisterJob<BatchWriteJob>("BatchWriteJob", System.TimeSpan.FromSeconds(1), System.TimeSpan.FromSeconds(1));
            await _scheduler.Start();
        }
        private async Task RegisterJob<TJob>(string jobName, string cronExpr) where TJob : IJob
        {
            string triggerName = $"{jobName}Trigger";
            var job = JobBuilder.Create<TJob>()
                .WithIdentity(jobName, "InfluxDBSink")
                .Build();
            var trigger = TriggerBuilder.Create()
                .WithIdentity(triggerName, "InfluxDBSink")
                .WithCronSchedule(cronExpr)
                .Build();
            await _scheduler.ScheduleJob(job, trigger);
        }

        private async Task RegisterJob<TJob>(string jobName, TimeSpan delay, TimeSpan interval) where TJob : IJob
        {
            string triggerName = $"{jobName}Trigger";
            var job = JobBuilder.Create<TJob>()
                .WithIdentity(jobName, "InfluxDBSink")
                .Build();

            // Each call adds a job and a trigger named after jobName, so registering the same name
            // twice in one scheduler makes ScheduleJob fail.
            var trigger = TriggerBuilder.Create()
                .WithIdentity(triggerName, "InfluxDBSink")
                .StartAt(DateTimeOffset.Now.Add(delay)) // 明确指定启动时间，避免立即触发
                .WithSimpleSchedule(x => x.WithInterval(interval).RepeatForever())
                .Build();

            await _scheduler.ScheduleJob(job, trigger);
        }
        public void Dispose()
        {
            // Passing false asks Quartz not to wait for a running job, such as an in-progress
            // flush, to finish.
            _scheduler?.Shutdown(false);
        }
    }
}
