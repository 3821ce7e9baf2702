/*
 * Tests the InfluxDB sink as the host wires it, through a fixture shared by the whole class:
 * points go in through WriteAsync, stay queued until a test runs BatchWriteJob itself, and are
 * read back with QueryStatistics. All tests write into the fixture's one database, and each uses
 * its own channel numbers (101–102, 201, 301, 401) so their points never overlap. Other tests run
 * CleanupJob against the fixture's 7-day retention and check that disposing a separate container
 * writes points still queued.
 */
using Autofac;
using Bridavel.InfluxDBSink.Jobs;
using Scada.Data.Dto.DataQuery;
using Scada.Log;
using static Bridavel.InfluxDBSink.Tests.InfluxSinkFixture;

namespace Bridavel.InfluxDBSink.Tests;

public class InfluxDBSinkTests(InfluxSinkFixture f) : IClassFixture<InfluxSinkFixture>
{
    [Fact]
    public async Task SampledWrites_AreFlushedByBatchWriteJob_AndReadBackInRange()
    {
        var t0 = DateTime.UtcNow.AddMinutes(-5);
        // Drops the sub-second part so the timestamps returned can be compared exactly with t0 and
        // t0+1s, e.g. 12:00:03.742 becomes 12:00:03.000.
        t0 = t0.AddTicks(-(t0.Ticks % TimeSpan.TicksPerSecond));
        await f.Sink.WriteAsync([Item(101, 1.5), Item(102, 10.0)], t0);
        await f.Sink.WriteAsync([Item(101, 2.5)], t0.AddMilliseconds(400)); // within the sample interval
        await f.Sink.WriteAsync([Item(101, 3.5), Item(102, "text")], t0.AddSeconds(1)); // text is not saved
        // The fixture keeps the scheduler in standby, so without this call nothing would be
        // written and the query would find no points.
        await f.Run<BatchWriteJob>();

        var r = await f.Sink.QueryStatistics(new QuerySeriesRequest
        {
            Cnls = ["101", "102"], Mode = QueryMode.Range, TimeStart = t0, TimeEnd = t0.AddSeconds(2)
        });

        // Converted with ToUniversalTime so they match the UTC t0 values whatever DateTimeKind the
        // query returns.
        Assert.Equal([t0, t0.AddSeconds(1)], r.Timestamp.Select(t => t.ToUniversalTime()));
        // With SampleIntervalMs 1000, the 2.5 written 400 ms after 1.5 is not kept, so the first
        // value of the interval stays.
        Assert.Equal([1.5, 3.5], r.ResultSet["101"]);
        // Channel 102 reads 0.0 at t0+1s, the slot where only its text value was written.
        Assert.Equal([10.0, 0.0], r.ResultSet["102"]);
    }

    [Fact]
    public async Task SlideQuery_ReadsOnlyTheRecentWindow_InDescendingOrder()
    {
        var t0 = DateTime.UtcNow.AddSeconds(-30);
        await f.Sink.WriteAsync([Item(201, 1.0)], t0.AddMinutes(-10));
        await f.Sink.WriteAsync([Item(201, 2.0)], t0.AddSeconds(-2));
        await f.Sink.WriteAsync([Item(201, 3.0)], t0);
        await f.Run<BatchWriteJob>();

        var r = await f.Sink.QueryStatistics(new QuerySeriesRequest
        {
            Cnls = ["201"], Mode = QueryMode.Slide, Duration = 5, DurationUnit = Unit.Minute, Order = OrderType.Desc
        });

        // The window is the last 5 minutes, so the point from t0−10 min (about 10.5 minutes ago)
        // is left out; Desc gives 3.0 before 2.0.
        Assert.Equal([3.0, 2.0], r.ResultSet["201"]);
    }

    [Fact]
    public async Task CleanupJob_DeletesPointsPastRetention()
    {
        var now = DateTime.UtcNow;
        await f.Sink.WriteAsync([Item(301, 1.0)], now.AddDays(-8));
        await f.Sink.WriteAsync([Item(301, 2.0)], now.AddDays(-6));
        await f.Run<BatchWriteJob>();
        // A 9-day window covers both the 8-day-old and the 6-day-old point.
        var request = new QuerySeriesRequest { Cnls = ["301"], Mode = QueryMode.Slide, Duration = 9, DurationUnit = Unit.Day };
        Assert.Equal([1.0, 2.0], (await f.Sink.QueryStatistics(request)).ResultSet["301"]);

        await f.Run<CleanupJob>();

        // With RetentionDays 7 in the fixture, the 8-day-old point is deleted and the 6-day-old
        // one stays.
        Assert.Equal([2.0], (await f.Sink.QueryStatistics(request)).ResultSet["301"]);
    }

    [Fact]
    public async Task DisposingTheHostContainer_WritesQueuedPoints()
    {
        var t0 = DateTime.UtcNow.AddMinutes(-3);
        t0 = t0.AddTicks(-(t0.Ticks % TimeSpan.TicksPerSecond));
        var builder = new ContainerBuilder();
        builder.RegisterInstance(f.Options);
        builder.RegisterInstance(new LogFile()).As<ILog>();
        builder.RegisterType<InfluxDBSink>().SingleInstance();
        // The sink is never given a BatchWriteJob run here; leaving the using block disposes the
        // container, and that alone must write the point, which the fixture's sink then reads from
        // the same database.
        using (var root = builder.Build())
            await root.Resolve<InfluxDBSink>().WriteAsync([Item(401, 4.0)], t0);

        var r = await f.Sink.QueryStatistics(new QuerySeriesRequest
        {
            Cnls = ["401"], Mode = QueryMode.Range, TimeStart = t0, TimeEnd = t0.AddSeconds(1)
        });
        Assert.Equal([4.0], r.ResultSet["401"]);
    }
}
