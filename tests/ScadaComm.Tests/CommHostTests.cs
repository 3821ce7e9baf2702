using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using DrvLocalPersister.Common;
using DrvLocalPersister.Shared;
using Grpc.Net.Client;
using MQTTnet;
using ProtoBuf.Grpc.Client;
using Scada.Comm.Devices;
using Scada.Comm.Drivers.DrvMqtt.Logic;
using Scada.Comm.Drivers.DrvSMQTTClient.Common;
using Scada.Comm.Host;
using Scada.Contract;
using Scada.Data.Dto.Commands;
using Scada.Data.Dto.DataQuery;
using Scada.Data.Models;
using Scada.Log;
using Scada.Server.Host;
using Scada.Transport;

namespace ScadaComm.Tests;

/// <summary>
/// Starts the server host, then the communicator from a config file with one line, and works its
/// driver through the point file, the broker on 127.0.0.1:1883 and the server's contracts.
/// </summary>
public class CommHostTests : IAsyncLifetime
{
    /// <summary>
    /// Folder the driver config files and point files are written to; InitializeAsync creates it
    /// before any test writes there.
    /// </summary>
    private static readonly string ConfigDir = Path.Combine(AppContext.BaseDirectory, "Config");
    /// <summary>
    /// JSON schema used as the struct template for the "Obj" subscription; it requires an integer
    /// "v", so a message whose "v" is a string does not match it.
    /// </summary>
    private const string Schema = """{ "type": "object", "properties": { "v": { "type": "integer" } }, "required": ["v"] }""";
    private readonly ILog log = new LogFile();
    private ServerHost server;
    private GrpcChannel channel;
    private CommHost comm;
    private IMqttClient mqtt;

    public async Task InitializeAsync()
    {
        // The server's Port is set one below this free port, and the gRPC channel is opened on the
        // free port itself, so the gRPC endpoint is expected one above the configured Port.
        int port = FreePort();
        server = new ServerHost(new ServerHostConfig
        {
            ProjectName = "Test" + Guid.NewGuid().ToString("N"),
            Port = port - 1,
            Channels = [new() { CnlNum = 101 }],
            MemoryCacheSink = new() { Enable = true, CacheDurationSeconds = 600 }
        }, AppContext.BaseDirectory, log);
        await server.StartAsync();
        channel = GrpcChannel.ForAddress($"http://127.0.0.1:{port}");
        mqtt = new MqttClientFactory().CreateMqttClient();
        await mqtt.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", 1883).Build());
        // StartMqtt and WritePoints write into ConfigDir, so it must exist before any test body
        // runs.
        Directory.CreateDirectory(ConfigDir);
    }

    public async Task DisposeAsync()
    {
        // comm is only set once a test calls StartComm, hence the null check.
        comm?.Stop();
        mqtt.Dispose();
        channel.Dispose();
        await server.DisposeAsync();
    }

    /// <summary>
    /// Writes a temporary JSON config with one server connection and one line whose line number and
    /// device number are both num, loads it into a CommHost, starts it and returns its only device.
    /// The $$ raw string keeps single braces literal, so only {{...}} is interpolated; cnls is
    /// inserted as raw JSON, and the default "{}" binds no tags to server channels. For example
    /// StartComm("DrvLocalPersister", 12, """{ "0001": 101 }""") maps tag 0001 of device 12 to
    /// channel 101.
    /// </summary>
    private DeviceLogic StartComm(string driver, int num, string cnls = "{}")
    {
        string file = Path.GetTempFileName();
        File.WriteAllText(file, $$"""
            { "Server": { "Host": "127.0.0.1", "Port": {{server.Config.Port}} },
              "Lines": [ { "CommLineNum": {{num}}, "Driver": "{{driver}}", "Devices": [ { "DeviceNum": {{num}}, "Cnls": {{cnls}} } ] } ] }
            """);
        comm = new CommHost(CommHostConfig.Load(file), AppContext.BaseDirectory, log);
        comm.Start();
        // The config declares exactly one device, so index 0 is the device under test.
        return comm.Devices[0];
    }

    /// <summary>
    /// Replaces the point file for line and device num with the given points, each named after its
    /// value and with that value as its Default. Deleting first drops points left by an earlier
    /// run, so tag codes start again from the first Id; the point with Id 1 becomes tag "0001".
    /// </summary>
    private static void WritePoints(int num, params (PayloadType Type, string Value)[] points)
    {
        string path = LocalPersisterHelper.GetFilePath(ConfigDir, num, num);
        File.Delete(path);
        using var context = new DataSourceContext(path).Init();
        context.UpdatePageAsync(add: points.Select(p => new DataPoint { Name = p.Value, DataType = p.Type, Default = p.Value }).ToList()).Wait();
    }

    /// <summary>
    /// Binding to port 0 lets the OS pick an unused loopback port; the listener is stopped so the
    /// caller can bind the port itself.
    /// </summary>
    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Writes the MQTT line file (broker address and port, no TLS) and the device file, with two
    /// subscriptions and one publication under topic, then starts the DrvMqtt line. It returns only
    /// once the device has tags, so later checks do not race the driver loading its config.
    /// </summary>
    private DeviceLogic StartMqtt(int num, string topic, int port = 1883)
    {
        File.WriteAllText(Path.Combine(ConfigDir, MQTTLineConfig.GetFileName(num)),
            $"""<MQTTLineConfig><ConnectionOptions ipAddress="127.0.0.1" port="{port}" useTls="false" /></MQTTLineConfig>""");
        File.WriteAllText(Path.Combine(ConfigDir, MQTTDeviceConfig.GetFileName(num)), $"""
            <MQTTDeviceConfig>
              <SubConfigs>
                <SubConfig topic="{topic}/num" tagCode="Num" dataType="double" />
                <SubConfig topic="{topic}/obj" tagCode="Obj" dataType="json"><StructTemplate>{Schema}</StructTemplate></SubConfig>
              </SubConfigs>
              <PubConfigs><PubConfig topic="{topic}/set" cmdCode="Set" dataType="int" /></PubConfigs>
            </MQTTDeviceConfig>
            """);
        DeviceLogic device = StartComm("DrvMqtt", num);
        Until(() => device.DeviceTags.All.Any());
        return device;
    }

    /// <summary>
    /// Polls condition every 100 ms and fails the test with "Timed out" once 30 seconds have passed
    /// without it becoming true.
    /// </summary>
    private static void Until(Func<bool> condition)
    {
        for (var watch = Stopwatch.StartNew(); !condition(); Thread.Sleep(100))
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "Timed out");
    }

    /// <summary>
    /// Returns the tag's value only when the tag exists and its status equals stat (1 by default);
    /// otherwise null, which never equals an expected number, so Until keeps polling.
    /// </summary>
    private static object Value(DeviceLogic device, string tagCode, int stat = 1) =>
        device.DeviceData.TryGet(tagCode, out object value, out int actualStat) && actualStat == stat ? value : null;

    /// <summary>
    /// Sends a command to the server over gRPC, as the web does; the driver is expected to pick it
    /// up from the server.
    /// </summary>
    private Task SendCommand(int deviceNum, string cmdCode, string payloadJson) =>
        channel.CreateGrpcService<IWebInteractionContract>().SendCommandAsync(new WriteCommandRequest
        {
            Command = new TeleCommand { DeviceNum = deviceNum, CmdCode = cmdCode, PayloadJson = payloadJson }
        });

    [Fact]
    public async Task LocalPersister_PublishesPoints_WritesCommandPayloads_RefusesUnconvertible()
    {
        // Three points get Ids 1 to 3, so tags 0001 to 0003: an INT64 of 5, a DOUBLE whose default
        // "abc" cannot be parsed, and a STRING "a".
        WritePoints(11, (PayloadType.INT64, "5"), (PayloadType.DOUBLE, "abc"), (PayloadType.STRING, "a"));
        DeviceLogic device = StartComm("DrvLocalPersister", 11);
        Until(() => Equals(Value(device, "0001"), 5));
        // The unparsable DOUBLE shows up as an empty string with status 0, not as a failed tag.
        Assert.Equal("", Value(device, "0002", 0));

        // A string payload sent to the INT64 point cannot be converted; the last assertion shows
        // it leaves the value at 5.
        await SendCommand(11, "0001", "\"x\"");
        await SendCommand(11, "0003", "\"b\"");
        // The wait on tag 0003 comes after both commands were sent, so the refused command on 0001
        // has already gone out when 0001 is read below.
        Until(() => Equals(Value(device, "0003"), "b"));
        Assert.Equal(5, Value(device, "0001"));
    }

    [Fact]
    public void PolledValues_AreReturnedByServerTrend()
    {
        WritePoints(12, (PayloadType.DOUBLE, "21.5"));
        // Binds tag 0001 to channel 101, the one channel the server is configured with.
        StartComm("DrvLocalPersister", 12, """{ "0001": 101 }""");
        var query = channel.CreateGrpcService<IQueryContract>();
        var request = new QueryTrendRequest { Cnls = ["101"], Mode = QueryMode.RealtimeBuffer };
        // Until needs a synchronous condition, so the gRPC call is blocked on with Result; the
        // first value in channel 101's realtime buffer must equal the polled 21.5.
        Until(() => query.QueryTrend(request).Result.ResultSet.GetValueOrDefault("101")?.FirstOrDefault() == 21.5);
    }

    [Fact]
    public async Task Mqtt_MessagesBecomeTagValues_CommandsArePublished()
    {
        // A unique topic keeps messages from other runs on the shared broker away from this
        // device.
        string topic = "test/" + Guid.NewGuid().ToString("N");
        DeviceLogic device = StartMqtt(21, topic);
        var published = new TaskCompletionSource<string>();
        // The handler is attached before subscribing so the command message cannot arrive
        // unobserved; TrySetResult keeps only the first message received.
        mqtt.ApplicationMessageReceivedAsync += e =>
            Task.FromResult(published.TrySetResult(e.ApplicationMessage.ConvertPayloadToString()));
        await mqtt.SubscribeAsync(topic + "/set");

        await mqtt.PublishStringAsync(topic + "/obj", """{ "v": 1 }""");
        // This payload's "v" is a string, so it breaks the schema; the Obj check below expects the
        // earlier value 1 to remain.
        await mqtt.PublishStringAsync(topic + "/obj", """{ "v": "x" }""");
        // Num is published last, and the Obj check only runs after Num has arrived.
        await mqtt.PublishStringAsync(topic + "/num", "21.5");
        Until(() => Equals(Value(device, "Num"), 21.5));
        Assert.Equal(1, ((JsonElement)Value(device, "Obj")).GetProperty("v").GetInt32());

        await SendCommand(21, "Set", "42");
        // The int command payload 42 is published on topic/set, where the test client receives it
        // as the text "42".
        Assert.Equal("42", await published.Task.WaitAsync(TimeSpan.FromSeconds(30)));
    }

    [Fact]
    public async Task Mqtt_ReconnectsAndResubscribes_AfterBrokerDropsLink()
    {
        string topic = "test/" + Guid.NewGuid().ToString("N");
        var device = (DevMqttLogic)StartMqtt(22, topic);

        // A client taking over the driver's client ID makes the broker drop the driver's link.
        using (IMqttClient intruder = new MqttClientFactory().CreateMqttClient())
        {
            await intruder.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", 1883).WithClientId("SMQTTClient-22").Build());
            Until(() => !device.IsConnected);
            await intruder.DisconnectAsync();
        }

        // Messages published while the driver is still resubscribing are not delivered to it, so
        // each polling round publishes again until one reaches the tag.
        Until(() =>
        {
            mqtt.PublishStringAsync(topic + "/num", "7").Wait();
            return Equals(Value(device, "Num"), 7.0);
        });
    }

    [Fact]
    public async Task Mqtt_SubscribesTopics_WhenBrokerComesUpAfterLineStart()
    {
        string topic = "test/" + Guid.NewGuid().ToString("N");
        int port = FreePort();
        // The line is pointed at a free port where no broker listens yet, so the driver starts
        // unconnected.
        var device = (DevMqttLogic)StartMqtt(23, topic, port);
        using Process broker = Process.Start("mosquitto", $"-p {port}");
        try
        {
            Until(() => device.IsConnected);
            using IMqttClient client = new MqttClientFactory().CreateMqttClient();
            await client.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", port).Build());
            // Publishing on every round covers the time between the driver connecting and its
            // subscriptions taking effect.
            Until(() =>
            {
                client.PublishStringAsync(topic + "/num", "8").Wait();
                return Equals(Value(device, "Num"), 8.0);
            });
        }
        finally
        {
            // Killing the broker in finally stops the mosquitto process even when an assertion
            // fails.
            broker.Kill();
        }
    }
}
