/*
 * Checks that DataSinkManager hands one write to each registered ICurrentDataSink: two recording
 * sinks are registered as the interface, a single batch is written through the manager, and each
 * sink must have received that batch and timestamp exactly once.
 */
using Autofac;
using Bridavel.DataSink;
using Scada.Log;
using Scada.Server.Interfaces;
using Scada.Server.Models;
using static Bridavel.Server.Tests.TestData;

namespace Bridavel.Server.Tests;

public class DataSinkManagerTests
{
    /// <summary>
    /// Keeps each call's list and time instead of writing anywhere.
    /// </summary>
    private class RecordingSink : ICurrentDataSink
    {
        public List<(List<CnlDataItem>, DateTime)> Batches { get; } = [];

        public Task WriteAsync(List<CnlDataItem> batch, DateTime sliceTimestamp)
        {
            Batches.Add((batch, sliceTimestamp));
            return Task.CompletedTask;
        }
    }

    [Fact]
    public async Task WriteAsync_HandsBatchToEverySink()
    {
        var first = new RecordingSink();
        var second = new RecordingSink();
        var builder = new ContainerBuilder();
        builder.RegisterInstance(first).As<ICurrentDataSink>();
        builder.RegisterInstance(second).As<ICurrentDataSink>();
        builder.RegisterInstance(new LogFile()).As<ILog>();
        builder.RegisterType<DataSinkManager>();
        using var container = builder.Build();

        var batch = new List<CnlDataItem> { Item(1, 1.0) };
        var time = DateTime.UtcNow;
        await container.Resolve<DataSinkManager>().WriteAsync(batch, time);

        // Tuple equality compares the list by reference, so each sink must hold the very list
        // passed in, not a copy.
        Assert.All(new[] { first, second }, s => Assert.Equal((batch, time), Assert.Single(s.Batches)));
    }
}
