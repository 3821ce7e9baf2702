/*
 * Tests the in-memory sink with a 60-second cache: values written per slice are read back as the
 * latest value, as per-channel history and through QueryTrend, which fills slots with NaN where a
 * channel has no number. A second test replays out-of-order, repeated and too-old writes under
 * both late-data policies.
 */
using Bridavel.MemoryCacheSink;
using Scada.Data.Dto.DataQuery;
using Scada.Extension;
using static Bridavel.Server.Tests.TestData;

namespace Bridavel.Server.Tests;

public class MemoryCacheSinkTests
{
    private static MemoryCacheSink.MemoryCacheSink CreateSink(LateDataPolicy policy = LateDataPolicy.Discard) =>
        new(new MemoryCacheSinkOptions { Enable = true, CacheDurationSeconds = 60, LateDataPolicy = policy });

    [Fact]
    public async Task WrittenValues_AreReadBack_AndTrendFillsGaps()
    {
        var sink = CreateSink();
        var t0 = DateTime.UtcNow.AddSeconds(-10);
        await sink.WriteAsync([Item(101, 1.5), Item(102, 7L)], t0);
        await sink.WriteAsync([Item(101, 2.5)], t0.AddSeconds(1));
        await sink.WriteAsync([Item(101, 3.5), Item(102, "text")], t0.AddSeconds(2));

        Assert.True(sink.TryGetLatest("101", out var latest));
        Assert.True(latest.TryGetNumber(out double v) && v == 3.5);
        Assert.Equal(3, sink.GetChannelHistory("101").Count);
        Assert.Single(sink.GetChannelHistory("102")); // strings are not cached by default

        // Only TimeStart is set, so the range runs from t0+1s; Desc lists t0+2s first.
        var trend = await sink.QueryTrend(new QueryTrendRequest
        {
            Cnls = ["101", "102", "999"],
            Mode = QueryMode.Range,
            TimeStart = t0.AddSeconds(1),
            Order = OrderType.Desc
        });
        Assert.Equal([t0.AddSeconds(2), t0.AddSeconds(1)], trend.Timestamp);
        Assert.Equal([3.5, 2.5], trend.ResultSet["101"]);
        // Channel 102 has only its t0 value and text that was not cached, and 999 was never
        // written, so each of their slots is NaN.
        Assert.All(trend.ResultSet["102"].Concat(trend.ResultSet["999"]), x => Assert.True(double.IsNaN(x)));
    }

    [Fact]
    public async Task LateData_FollowsPolicy()
    {
        var t0 = DateTime.UtcNow.AddSeconds(-10);
        foreach (var policy in new[] { LateDataPolicy.Discard, LateDataPolicy.InsertOrdered })
        {
            var sink = CreateSink(policy);
            await sink.WriteAsync([Item(1, 1.0)], t0);
            await sink.WriteAsync([Item(1, 3.0)], t0.AddSeconds(2));
            await sink.WriteAsync([Item(1, 2.0)], t0.AddSeconds(1));
            await sink.WriteAsync([Item(1, 4.0)], t0.AddSeconds(2)); // same slice time again
            await sink.WriteAsync([Item(1, 0.0)], t0.AddSeconds(-120)); // past the window

            var values = sink.GetChannelHistory("1").Select(d => d.Payload.Double).ToList();
            // Discard drops the 2.0 that arrives after the t0+2s point, while InsertOrdered places
            // it in time order; in both, the repeated slice time adds 4.0 after 3.0, and the point
            // 120 s old is outside the 60-second cache.
            Assert.Equal(policy == LateDataPolicy.Discard ? [1.0, 3.0, 4.0] : [1.0, 2.0, 3.0, 4.0], values);

            var trend = await sink.QueryTrend(new QueryTrendRequest { Cnls = ["1"], Mode = QueryMode.RealtimeBuffer });
            // The realtime buffer ends with the last value stored, 4.0, under either policy.
            Assert.Equal(4.0, trend.ResultSet["1"].Last());
        }
    }
}
