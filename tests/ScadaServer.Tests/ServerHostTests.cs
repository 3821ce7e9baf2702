/*
 * Starts a fresh in-process server host per test and calls it through the clients the communicator
 * and the web use, plus the gRPC contracts. xUnit makes a new class instance for each test, so
 * InitializeAsync and DisposeAsync wrap every test and counts such as the three events are not
 * affected by other tests. Data goes in through CollectorInteraction or WebInteraction and is
 * checked through the query and event contracts.
 */
using System.Net;
using System.Net.Sockets;
using Grpc.Net.Client;
using ProtoBuf.Grpc.Client;
using Scada.Client;
using Scada.Comm.Services;
using Scada.Contract;
using Scada.Data.Dto.DataQuery;
using Scada.Data.Models;
using Scada.Data.Models.EventLogDomain;
using Scada.Log;
using Scada.Protocol;
using Scada.Server.Host;
using Scada.Transport;
using Scada.Web.Services;

namespace ScadaServer.Tests;

/// <summary>
/// Starts the server host on a free loopback port and calls it as the communicator and the web do.
/// </summary>
public class ServerHostTests : IAsyncLifetime
{
    private readonly ILog log = new LogFile();
    private ServerHost host;
    private GrpcChannel channel;

    /// <summary>
    /// Built on each use, so it always carries the port of the host started for the current test.
    /// </summary>
    private ConnectionOptions Connection => new() { Host = "127.0.0.1", Port = host.Config.Port };

    public async Task InitializeAsync()
    {
        // Port 0 makes the OS choose a free loopback port; the listener is stopped at once so the
        // host can take it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        var config = new ServerHostConfig
        {
            ProjectName = "Test" + Guid.NewGuid().ToString("N"),
            Port = port - 1,
            Channels = [new() { CnlNum = 101, Name = "Temperature" }],
            Modules = ["Bridavel.Alarm.Logic.AlarmModule, Bridavel.Alarm"],
            MemoryCacheSink = new() { Enable = true, CacheDurationSeconds = 600 }
        };
        host = new ServerHost(config, AppContext.BaseDirectory, log);
        await host.StartAsync();
        channel = GrpcChannel.ForAddress($"http://127.0.0.1:{port}");
    }

    public async Task DisposeAsync()
    {
        channel.Dispose();
        await host.DisposeAsync();
    }

    /// <summary>
    /// One slice for channel 101 at the current time, with status 1 and the value carried both as a
    /// number and as a payload.
    /// </summary>
    private static Slice Slice(double value) =>
        new(DateTime.UtcNow, [101], [new CnlData(value, 1, Payload.Create(value))]);

    [Fact]
    public async Task CurrentData_ReachesSinksAndAlarms()
    {
        var collector = new CollectorInteraction(Connection, log);
        collector.WriteCurrentData([Slice(20)], WriteDataFlags.Default);
        collector.WriteCurrentData([Slice(95)], WriteDataFlags.Default);

        var trend = await channel.CreateGrpcService<IQueryContract>()
            .QueryTrend(new QueryTrendRequest { Cnls = ["101"], Mode = QueryMode.RealtimeBuffer });
        // The realtime buffer keeps both writes in the order they were made.
        Assert.Equal([20.0, 95.0], trend.ResultSet["101"]);

        var events = await channel.CreateGrpcService<IWebInteractionContract>()
            .QueryEventAsync(new QueryEventLogRequest { EventType = EventType.Alarm });
        // Of the two values only 95 leads to an alarm event, and the description names the channel
        // and the value.
        Assert.Equal("High temperature: Temperature:95", Assert.Single(events.Data.Items).Description);
    }

    [Fact]
    public void Command_IsReturnedOnce_ToItsDevice()
    {
        var web = new WebInteraction(Connection, log);
        var collector = new CollectorInteraction(Connection, log);
        var cmd = new TeleCommand { DeviceNum = 1, CmdCode = "Start", PayloadJson = "5" };

        Assert.True(web.SendCommand(cmd, WriteCommandFlags.Default).IsSuccessful);
        // A command addressed to device 1 is not handed to a request for device 2.
        Assert.Null(collector.GetCommand([2]));
        var received = collector.GetCommand([1]);
        // The payload JSON "5" comes back as an int 5 with the same command ID.
        Assert.Equal((cmd.CommandID, "Start", 5), (received.CommandID, received.CmdCode, received.Payload.GetInt32()));
        // The command was removed when it was handed over, so a second request gets nothing.
        Assert.Null(collector.GetCommand([1]));
    }

    [Fact]
    public async Task Events_ArePagedAndFiltered()
    {
        var web = new WebInteraction(Connection, log);
        foreach (var (source, level) in new[] { ("A", EventLevel.Info), ("B", EventLevel.Error), ("B", EventLevel.Info) })
            await web.AddEventAsync(new EventLog { EventType = EventType.Alarm, Source = source, EventLevel = level, TriggerTime = DateTime.UtcNow });

        // Total counts all three events while Items holds only the page size of two.
        var page = await web.QueryEventAsync(new QueryEventLogRequest { PageSize = 2 });
        Assert.Equal((3, 2), (page.Total, page.Items.Count));
        // Source and level combine: of the two "B" events only one is Info.
        var filtered = await web.QueryEventAsync(new QueryEventLogRequest { Source = "B", EventLevel = EventLevel.Info });
        Assert.Single(filtered.Items);
        Assert.Equal(3, (await web.ReadRecentAsync(null)).Count);
    }
}
