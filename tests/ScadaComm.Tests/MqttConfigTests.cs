/*
 * Checks that the MQTT line and device configs saved to files load back unchanged. Each config is
 * built in memory, saved with Save, loaded into a fresh instance with Load, and compared member by
 * member. The files are named by GetFileName from the same number, as the driver finds them.
 */
using Scada.Comm.Drivers.DrvSMQTTClient.Common;

namespace ScadaComm.Tests;

/// <summary>
/// The MQTT admin view saves the line and device files through these classes; the driver reads them back.
/// </summary>
public class MqttConfigTests
{
    [Fact]
    public void SavedConfigs_LoadBackAsTheDriverReadsThem()
    {
        // A temporary folder keeps the two files away from other tests; it is removed at the end.
        string dir = Directory.CreateTempSubdirectory().FullName;
        string lineFile = Path.Combine(dir, MQTTLineConfig.GetFileName(7));
        string devFile = Path.Combine(dir, MQTTDeviceConfig.GetFileName(7));

        MQTTLineConfig line = new();
        line.ConnectionOptions.IPAddress = "10.0.0.5";
        line.ConnectionOptions.Port = 8883;
        line.ConnectionOptions.UserName = "user";
        // The password holds XML special characters and a quote, so the round trip also checks
        // that they are escaped on save and restored on load.
        line.ConnectionOptions.Password = "p<&>\"";
        line.ConnectionOptions.UseTls = true;
        Assert.True(line.Save(lineFile, out string errMsg), errMsg);

        MQTTDeviceConfig dev = new();
        // Every SubConfig field is set to a value other than its default where possible, Active
        // false for instance, so a member dropped by save or load shows up in the comparison.
        dev.SubConfigs.Add(new SubConfig { Active = false, Topic = "a/b", DataType = "json", DisplayName = "a/b",
            StructTemplateName = "T", StructTemplate = """{ "type": "object", "required": ["v"] }""", TagCode = "a/b" });
        dev.PubConfigs.Add(new PubConfig { Topic = "c/d", DataType = "int", DisplayName = "c/d", CmdNum = 3, CmdCode = "c/d" });
        Assert.True(dev.Save(devFile, out errMsg), errMsg);

        MQTTLineConfig line2 = new();
        MQTTDeviceConfig dev2 = new();
        Assert.True(line2.Load(lineFile, out errMsg), errMsg);
        Assert.True(dev2.Load(devFile, out errMsg), errMsg);
        // strict: true makes Assert.Equivalent also fail on public members present on only one
        // side, not just on differing values.
        Assert.Equivalent(line.ConnectionOptions, line2.ConnectionOptions, strict: true);
        Assert.Equivalent(dev.SubConfigs, dev2.SubConfigs, strict: true);
        Assert.Equivalent(dev.PubConfigs, dev2.PubConfigs, strict: true);
        Directory.Delete(dir, true);
    }
}
