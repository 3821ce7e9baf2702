/*
 * Registers the event center in an Autofac container. A single, auto-started host opens a child
 * scope named "event-center" that loads EventCenterModule. The facade then resolves the service
 * and the repository from that scope. Disposing the scope releases the shared IFreeSql.
 */
using Autofac;
using Scada.Server.Interfaces;
using System;
using Bridavel.EventCenter.DataBase;
using Bridavel.EventCenter.Services;

namespace Bridavel.EventCenter
{
    public static class EventCenterExtensions
    {
        public static Autofac.ContainerBuilder AddEventCenter(this ContainerBuilder builder)
        {
            // AutoActivate together with IStartable runs Start when the container is built, so
            // Scope is set before the facade first uses it.
            builder.RegisterType<EventCenterScopeHost>()
                .SingleInstance()
                .AsSelf()
                .As<IStartable>()
                .AutoActivate();
            builder.RegisterType<EventCenterFacade>().As<IEventCenterFacade>().SingleInstance();
            return builder;
        }
    }


    internal sealed class EventCenterScopeHost : IStartable, IDisposable
    {
        private readonly ILifetimeScope _root;

        public EventCenterScopeHost(ILifetimeScope root) => _root = root;
        private System.Timers.Timer _timer;
        public ILifetimeScope Scope { get; private set; } = default;
        public void Start()
        {
            Scope = _root.BeginLifetimeScope("event-center", b => b.RegisterModule<EventCenterModule>());
            // Resolving the service here builds it at startup, together with its buffer,
            // repository and database.
            Scope.Resolve<EventLogService>();
        }
        public void Dispose()
        {
            // Disposing the scope triggers OnRelease, which disposes the IFreeSql instance.
            Scope?.Dispose();
            _timer?.Dispose();
        }
    }

    public sealed class EventCenterModule : Module
    {
        protected override void Load(ContainerBuilder b)
        {
            b.RegisterType<FreeSqlFactory>().SingleInstance();
            b.Register(ctx => ctx.Resolve<FreeSqlFactory>().Build()).As<IFreeSql>()
                .SingleInstance().OnRelease(db => db.Dispose());
            // Inside the event-center scope there is one repository, and EventLogService holds
            // that same instance.
            b.RegisterType<EventLogRepository>().InstancePerLifetimeScope();
            b.RegisterType<EventLogService>().SingleInstance();
        }
    }
}
