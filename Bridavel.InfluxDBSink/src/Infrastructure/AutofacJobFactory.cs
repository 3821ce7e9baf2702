/*
 * Lets Quartz create each job by resolving its type from the Autofac lifetime scope, so the job's
 * constructor dependencies are injected; a resolution failure is logged with the type name and
 * rethrown to the scheduler.
 */
using Autofac;
using Quartz;
using Quartz.Spi;
using Scada.Log;
using System;

namespace Bridavel.InfluxDBSink.Infrastructure
{

    /// <summary>
    /// 任务工厂
    /// </summary>
    internal class AutofacJobFactory(ILifetimeScope lifetimeScope, ILog log) : IJobFactory
    {
        public IJob NewJob(TriggerFiredBundle bundle, IScheduler scheduler)
        {
            // Read before the try so the error message still has a name when JobType is null.
            string jobTypeName = bundle.JobDetail.JobType?.FullName ?? "UnknownJobType";

            try
            {
                return (IJob)lifetimeScope.Resolve(bundle.JobDetail.JobType);
            }
            catch (Exception ex)
            {
                log.WriteError($"[{typeof(AutofacJobFactory).FullName}] Failed to resolve job: {jobTypeName}", ex);
                throw;
            }
        }

        public void ReturnJob(IJob job)
        {
            // No implementation here, as Autofac handles the lifecycle.
        }
    }
}
