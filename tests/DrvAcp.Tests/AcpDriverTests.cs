/*
 * Runs one server host and one communicator per test instance and drives the communicator's first
 * device through real polling and commands. InitializeAsync starts the server before the
 * communicator so the communicator can connect to it at once, and DisposeAsync stops them in
 * reverse order. Tests read results only through Until, which waits for a tag to reach good status
 * and an expected value, because polling and command handling run on the communicator's own
 * threads.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Grpc.Net.Client;
using ProtoBuf.Grpc.Client;
using Scada.Comm.Devices;
using Scada.Comm.Host;
using Scada.Contract;
using Scada.Data.Dto.Commands;
using Scada.Data.Models;
using Scada.Log;
using Scada.Server.Host;

namespace DrvAcp.Tests;

/// <summary>
/// Starts the server host, then the communicator with the shipped ACP config, whose device reads and
/// writes the stand-in PLC of the shipped Config/AcpDevices.json; commands go through the server.
/// </summary>
public class AcpDriverTests : IAsyncLifetime
{
    /// <summary>
    /// One log object is shared by the server host and every communicator the tests create.
    /// </summary>
    private readonly ILog log = new LogFile();
    private ServerHost server;
    private GrpcChannel channel;
    private CommHost comm;
    private DeviceLogic device;

    public async Task InitializeAsync()
    {
        // Binding to port 0 lets the system pick a free loopback port, and the listener is stopped
        // at once to release that port before the hosts use it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        // A fresh GUID in the project name keeps each test instance's project apart from the
        // others.
        server = new ServerHost(new ServerHostConfig { ProjectName = "Acp" + Guid.NewGuid().ToString("N"), Port = port - 1 },
            AppContext.BaseDirectory, log);
        await server.StartAsync();
        channel = GrpcChannel.ForAddress($"http://127.0.0.1:{port}");

        CommHostConfig config = CommHostConfig.Load(Path.Combine(AppContext.BaseDirectory, "Config", "ScadaCommConfig.Acp.json"));
        // The communicator's server port is replaced with the port this run's server was given,
        // whatever the shipped file holds.
        config.Server.Port = server.Config.Port;
        comm = new CommHost(config, AppContext.BaseDirectory, log);
        comm.Start();
        device = comm.Devices[0];
    }

    public async Task DisposeAsync()
    {
        comm.Stop();
        channel.Dispose();
        await server.DisposeAsync();
    }

    /// <summary>
    /// Polls every 100 ms and returns the value once the tag exists, has status 1 and passes the
    /// condition; after 30 s the assertion fails the test.
    /// </summary>
    private object Until(string tagCode, Func<object, bool> condition)
    {
        for (var watch = Stopwatch.StartNew(); ; Thread.Sleep(100))
        {
            if (device.DeviceData.TryGet(tagCode, out object value, out int stat) && stat == 1 && condition(value))
                return value;
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), $"{tagCode} did not get the expected value");
        }
    }

    /// <summary>
    /// Builds a code-first gRPC client on the shared channel for each call; tests confirm a
    /// command's effect by reading tags, not from the call's result.
    /// </summary>
    private Task SendCommand(string cmdCode, string payloadJson) =>
        channel.CreateGrpcService<IWebInteractionContract>().SendCommandAsync(new WriteCommandRequest
        {
            Command = new TeleCommand { DeviceNum = device.DeviceNum, CmdCode = cmdCode, PayloadJson = payloadJson }
        });

    /// <summary>
    /// Struct tag values arrive as JsonElement, and the cast throws for any other value type.
    /// </summary>
    private static JsonElement Json(object value) => (JsonElement)value;

    [Fact]
    public void ReadConfigs_BecomeTagsWithPlcValues()
    {
        Until("Speed", v => v is 12.5f);
        Assert.Equal(["Speed", "PartCount", "Recipe", "Setpoint", "Temperatures", "Counters", "Motor", "Target"],
            device.DeviceTags.All.Select(t => t.Code));
        Assert.Equal(42, Until("PartCount", _ => true));
        Assert.Equal("Bracket-A", Until("Recipe", _ => true));
        Assert.Equal(new[] { 21.5f, 22f, 23.25f, 24f }, Until("Temperatures", _ => true));
        JsonElement motor = Json(Until("Motor", _ => true));
        Assert.Equal(1500f, motor.GetProperty("speed").GetSingle());
        Assert.True(motor.GetProperty("running").GetBoolean());
    }

    [Fact]
    public void Sessions_KeepThePollingDelay()
    {
        Until("Speed", _ => true);
        var sessionTimes = new HashSet<DateTime>();
        for (var watch = Stopwatch.StartNew(); watch.ElapsedMilliseconds < 1000; Thread.Sleep(1))
            sessionTimes.Add(device.LastSessionTime);
        // Sampling LastSessionTime every millisecond for one second and counting the distinct
        // values gives the number of sessions; 1 to 6 shows the sessions are spaced by the polling
        // delay rather than run back to back.
        Assert.InRange(sessionTimes.Count, 1, 6);
    }

    [Fact]
    public async Task Commands_WriteScalarAndStructFromJson()
    {
        await SendCommand("Setpoint", "35.5");
        await SendCommand("SetTarget", """{ "x": 10.5, "y": -2, "label": "P1" }""");
        Until("Setpoint", v => v is 35.5);
        Until("Target", v => Json(v).GetProperty("x").GetDouble() == 10.5 &&
            Json(v).GetProperty("y").GetDouble() == -2 && Json(v).GetProperty("label").GetString() == "P1");
    }

    [Fact]
    public async Task ArrayCommand_OutOfElementRange_WritesNothing()
    {
        // The array is sent as a JSON string that holds array text; 70000 is above the short
        // maximum of 32767, so the whole write is refused, not just the last element.
        await SendCommand("Counters", "\"[4, 5, 70000]\"");
        // The Setpoint command acts as a marker: once Setpoint reads 7, the Counters command sent
        // before it has been handled, so Counters still reads its original 1, 2, 3.
        await SendCommand("Setpoint", "7");
        Until("Setpoint", v => v is 7.0);
        Assert.Equal(new short[] { 1, 2, 3 }, Until("Counters", _ => true));

        await SendCommand("Counters", "\"[4, 5, 6]\"");
        Until("Counters", v => ((short[])v).SequenceEqual(new short[] { 4, 5, 6 }));
    }

    [Fact]
    public async Task StructCommand_TakesReadSideKeys_WritesNothingOnBadField_AndFailedReadIsUndefined()
    {
        const string Fields = """<fields><field varName="X" dataType="LREAL" /><field varName="Y" dataType="LREAL" /><field varName="Label" dataType="STRING" /></fields>""";
        // The config for device 26 reads a variable that does not exist and a struct whose fields
        // use capitalized names, and it writes the same struct.
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "Config", "DrvAcp_026.xml"), $"""
            <AcpDeviceConfig>
              <ReadConfigs>
                <ReadConfig tagCode="Missing" varName="GVL.Missing" dataType="REAL" />
                <ReadConfig tagCode="Setpoint" varName="GVL.Setpoint" dataType="LREAL" />
                <ReadConfig tagCode="Target" varName="Axis.Target" dataType="STRUCT" isStruct="true">{Fields}</ReadConfig>
              </ReadConfigs>
              <WriteConfigs><WriteConfig cmdCode="SetTarget" varName="Axis.Target" dataType="STRUCT" isStruct="true">{Fields}</WriteConfig></WriteConfigs>
            </AcpDeviceConfig>
            """);
        comm.Stop();
        comm = new CommHost(new CommHostConfig { Server = { Host = "127.0.0.1", Port = server.Config.Port },
            Lines = [new() { CommLineNum = 25, Driver = "DrvAcp", Devices = [new() { DeviceNum = 26 }] }] }, AppContext.BaseDirectory, log);
        comm.Start();
        device = comm.Devices[0];

        await SendCommand("SetTarget", """{ "X": 3.5, "Y": 4, "Label": "Mixed" }""");
        // X cannot become an LREAL, so this command writes nothing and Label keeps the value Mixed
        // from the first command.
        await SendCommand("SetTarget", """{ "X": "far", "Y": 5, "Label": "Bad" }""");
        await SendCommand("Setpoint", "9");
        Until("Setpoint", v => v is 9.0);
        JsonElement target = Json(Until("Target", _ => true));
        Assert.Equal((3.5, "Mixed"), (target.GetProperty("X").GetDouble(), target.GetProperty("Label").GetString()));
        Assert.True(device.DeviceData.TryGet("Missing", out _, out int stat) && stat == 0);
    }
}
