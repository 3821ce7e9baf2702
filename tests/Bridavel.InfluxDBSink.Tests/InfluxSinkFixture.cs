using Autofac;
using Bridavel.InfluxDBSink.Infrastructure;
using InfluxData.Net.InfluxDb;
using Quartz;
using Scada.Data.Models;
using Scada.Log;
using Scada.Server.Interfaces;
using Scada.Server.Models;
using Scada.Transport;

namespace Bridavel.InfluxDBSink.Tests;

/// <summary>
/// The sink as the server host joins it, on the influxd at 127.0.0.1:8086 with a database of its own;
/// the scheduler is held in standby so the tests run the jobs themselves.
/// </summary>
public sealed class InfluxSinkFixture : IAsyncLifetime
{
    private IContainer container;

    public InfluxDBSinkOptions Options { get; } = new()
    {
        DbName = $"bridavel_test_{Guid.NewGuid():N}", SampleIntervalMs = 1000, RetentionDays = 7, MaxRetryCount = 3
    };

    public InfluxDBSink Sink { get; private set; }

    /// <summary>The sink's own child scope, which holds its jobs and scheduler.</summary>
    public ILifetimeScope Scope { get; private set; }

    public static CnlDataItem Item(int cnlNum, object value) =>
        new() { CnlNum = cnlNum.ToString(), Data = new CnlData(0, 1, Payload.Create(value)) };

    public Task Run<TJob>() where TJob : IJob => Scope.Resolve<TJob>().Execute(null);

    public async Task InitializeAsync()
    {
        var builder = new ContainerBuilder();
        builder.RegisterInstance(Options);
        builder.RegisterInstance(new LogFile()).As<ILog>();
        builder.RegisterType<InfluxDBSink>().AsSelf().As<ICurrentDataSink>().SingleInstance();
        container = builder.Build();
        container.ChildLifetimeScopeBeginning += (_, e) => Scope = e.LifetimeScope;

        Sink = container.Resolve<InfluxDBSink>();
        await Sink.StartSchedulerAsync();
        await Scope.Resolve<IScheduler>().Standby();
    }

    public async Task DisposeAsync()
    {
        var client = Scope.Resolve<InfluxDbClient>();
        Scope.Dispose();
        container.Dispose();
        await client.Client.QueryAsync($"DROP DATABASE \"{Options.DbName}\"");
    }
}
