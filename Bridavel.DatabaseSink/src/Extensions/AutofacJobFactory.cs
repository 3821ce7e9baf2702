/*
 * Lets Quartz build each fired job by resolving its job type from an Autofac lifetime scope.
 * Resolution failures are logged and rethrown so the scheduler sees them. ReturnJob does nothing,
 * which leaves disposal to the scope.
 */
using System;
using Autofac;
using Quartz;
using Quartz.Spi;
using Scada.Log;

namespace Bridavel.DatabaseSink.Extensions;

internal class AutofacJobFactory : IJobFactory
{
    private readonly ILifetimeScope _lifetimeScope;
    private readonly ILog _log;

    public AutofacJobFactory(ILifetimeScope lifetimeScope, ILog log)
    {
        _lifetimeScope = lifetimeScope;
        _log = log;
    }

    public IJob NewJob(TriggerFiredBundle bundle, IScheduler scheduler)
    {
        // The name is taken before resolving so the log line still has text when JobType is null.
        var jobTypeName = bundle.JobDetail.JobType?.FullName ?? "UnknownJobType";
        try
        {
            return (IJob)_lifetimeScope.Resolve(bundle.JobDetail.JobType!);
        }
        catch (Exception ex)
        {
            _log.WriteError($"[{typeof(AutofacJobFactory).FullName}] Failed to resolve job: {jobTypeName}", ex);
            throw;
        }
    }

    public void ReturnJob(IJob job)
    {
    }
}
