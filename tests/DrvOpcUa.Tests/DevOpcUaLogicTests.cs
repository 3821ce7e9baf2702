/*
 * Each test gets a fresh address-space server and device, because xUnit builds a new class
 * instance for each test. The constructor runs the host's start sequence: line start, tag and data
 * set-up, and a first session. Dispose ends the line before it stops the server. Tag values change
 * on the driver's own schedule, so tests read them through WaitFor, which gives up after 100
 * checks spaced 50 ms apart, about 5 s.
 */
using System.Text.Json;
using Opc.Ua.StandIn;
using Scada.Comm;
using Scada.Comm.Config;
using Scada.Comm.Devices;
using Scada.Comm.Drivers;
using Scada.Comm.Drivers.DrvOpcUa.Logic;
using Scada.Data.Models;
using Scada.Log;
using Scada.Storages;

namespace DrvOpcUa.Tests;

/// <summary>
/// Drives the device of the shipped config (line 3, device 3) through the host's calls against the
/// stand-in server of the shipped address-space file.
/// </summary>
public class DevOpcUaLogicTests : IDisposable
{
    private class Context : ICommContext, ILineContext
    {
        public Context()
        {
            AppDirs.Init(AppContext.BaseDirectory);
            Storage = new FileStorage(AppDirs);
        }

        public CommDirs AppDirs { get; } = new();
        public ILog Log { get; } = new LogFile();
        public IStorage Storage { get; }
        public int CommLineNum => 3;
        public LineConfig LineConfig { get; } = new() { CommLineNum = 3 };
    }

    private static readonly string SpaceFile = Path.Combine(AppContext.BaseDirectory, "OpcUaServer.AddressSpace.json");
    /// <summary>
    /// Field initializers run before the constructor, so the server is up before the device's first
    /// session; the field is reassigned when a test restarts the server, so Dispose stops the
    /// newest one.
    /// </summary>
    private AddressSpaceServer server = AddressSpaceServer.Start(SpaceFile);
    private readonly DeviceLogic device;

    public DevOpcUaLogicTests()
    {
        Context context = new();
        device = new DrvOpcUaLogic(context).CreateDevice(context, new DeviceConfig { DeviceNum = 3, PollingOptions = { Delay = 0 } });
        device.OnCommLineStart();
        device.InitDeviceTags();
        device.InitDeviceData();
        device.Session();
    }

    public void Dispose()
    {
        device.OnCommLineTerminate();
        server.Stop();
    }

    private object WaitFor(string tagCode, Func<object, bool> condition)
    {
        for (int i = 0; i < 100; i++)
        {
            if (device.DeviceData.TryGet(tagCode, out object value, out int stat) && stat == 1 && condition(value))
                return value;
            Thread.Sleep(50);
        }
        throw new Xunit.Sdk.XunitException($"{tagCode} did not get the expected value");
    }

    private void WaitForJson(string tagCode, Func<JsonElement, bool> condition) =>
        WaitFor(tagCode, value => value is JsonElement json && condition(json));

    /// <summary>
    /// Returns LastRequestOK as read right after SendCommand returns, which the tests take as the
    /// result of this command.
    /// </summary>
    private bool Command(string code, double cmdVal = 0, string payload = null)
    {
        device.SendCommand(new TeleCommand { DeviceNum = 3, CmdCode = code, CmdVal = cmdVal, PayloadJson = payload });
        return device.LastRequestOK;
    }

    [Fact]
    public void SubscribedItems_BecomeTagsFollowingChanges()
    {
        Assert.Equal(DeviceStatus.Normal, device.DeviceStatus);
        Assert.Equal(["Temperature", "PartCount", "Mode", "Positions", "Axis1", "Robot"], device.DeviceTags.All.Select(t => t.Code));
        Assert.Equal([0.0, 90, 180, 0], (double[])WaitFor("Positions", _ => true));
        WaitFor("Temperature", value => value is 21.5);

        // The new value is set only on the server, and the tag follows it without any further
        // Session call.
        server.SetValue("ns=1;s=Cell.Temperature", 23.0);
        WaitFor("Temperature", value => value is 23.0);
    }

    [Fact]
    public void ObjectAndStructureItems_BecomeJsonTags()
    {
        WaitForJson("Robot", json => json.GetProperty("Speed").GetDouble() == 0.5 &&
            json.GetProperty("Gripper").GetProperty("Force").GetSingle() == 12.5f);
        WaitForJson("Axis1", json => json.GetProperty("Label").GetString() == "Base" && json.GetProperty("Limits")[1].GetInt32() == 170);

        server.SetValue("ns=1;s=Robot.Running", true);
        WaitForJson("Robot", json => json.GetProperty("Running").GetBoolean());
    }

    [Fact]
    public void Command_WritesScalarNode()
    {
        Assert.True(Command("PartCount", 7));
        WaitFor("PartCount", value => value is 7);
        Assert.True(Command("Mode", payload: "\"Manual\""));
        WaitFor("Mode", value => value is "Manual");
    }

    [Fact]
    public void JsonCommand_WritesObjectPartlyAndStructure()
    {
        // Running is not in the payload and still reads false afterwards, so an object write
        // changes only the fields it names.
        Assert.True(Command("Robot", payload: """{"Speed": 2.5, "Gripper": {"Force": 20}}"""));
        WaitForJson("Robot", json => json.GetProperty("Speed").GetDouble() == 2.5 &&
            json.GetProperty("Gripper").GetProperty("Force").GetSingle() == 20 && !json.GetProperty("Running").GetBoolean());

        // Label is left out and keeps the value Base, so a structure write also keeps the fields
        // it does not name.
        Assert.True(Command("Axis1", payload: """{"Speed": 3, "Limits": [-90, 90]}"""));
        WaitForJson("Axis1", json => json.GetProperty("Speed").GetDouble() == 3 &&
            json.GetProperty("Limits")[0].GetInt32() == -90 && json.GetProperty("Label").GetString() == "Base");
    }

    [Fact]
    public void ObjectCommand_WithUnconvertibleField_WritesNoField()
    {
        // Speed cannot become a number, so the command fails and Running, though valid, is not
        // written; the next good command shows that Running is still false.
        Assert.False(Command("Robot", payload: """{"Running": true, "Speed": "fast"}"""));
        Assert.True(Command("Robot", payload: """{"Speed": 1}"""));
        WaitForJson("Robot", json => json.GetProperty("Speed").GetDouble() == 1 && !json.GetProperty("Running").GetBoolean());
    }

    [Fact]
    public void Commands_UnknownOrToReadOnlyNode_Fail()
    {
        Assert.False(Command("NoSuchCommand"));
        Assert.False(Command("SerialNumber", payload: "\"X\""));
    }

    [Fact]
    public void Session_ReconnectsAfterServerComesBack()
    {
        WaitFor("Temperature", value => value is 21.5);
        server.Stop();
        // With the server gone, a session puts the device in Error and marks the tag with status
        // 0.
        device.Session();
        Assert.Equal(DeviceStatus.Error, device.DeviceStatus);
        Assert.True(device.DeviceData.TryGet("Temperature", out _, out int stat) && stat == 0);

        server = AddressSpaceServer.Start(SpaceFile);
        device.Session();
        Assert.Equal(DeviceStatus.Normal, device.DeviceStatus);
        WaitFor("Temperature", value => value is 21.5);
    }
}
