/*
 * Saves one alarm with one rule into a new temporary directory with SaveToFileName, loads it back
 * with LoadFormFileName into a fresh AlarmRulesDataServer, and compares the alarm's guid, level
 * and match flag and the rule's site name, kind and judge text.
 */
using Scada.Data.Models.EventLogDomain;
using Scada.Server.AlarmRulesData;
using Scada.Server.Enums;

namespace Bridavel.Server.Tests;

public class AlarmRulesFileTests
{
    [Fact]
    public void SavedRules_AreLoadedBack()
    {
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        var saved = new AlarmRulesDataServer();
        saved.alarmDataSetting.AlarmDatas.Add(new AlarmDataConfig
        {
            Guid = Guid.NewGuid(), AlarmContent = "High", Alarmlevel = EventLevel.Error, IsMatchAll = true,
            AlarmRules = [new() { SiteName = "Temperature", AlarmRule = AlarmRule.Larger, JudgeContent = "80" }]
        });

        Assert.True(saved.SaveToFileName(dir, out _));
        // The level is written into the file as its name in quotes, not as a number.
        Assert.Contains("\"Error\"", File.ReadAllText(Path.Combine(dir, AlarmRulesDataServer.FileName)));
        var loaded = new AlarmRulesDataServer();
        Assert.True(loaded.LoadFormFileName(dir, out _));
        var alarm = Assert.Single(loaded.alarmDataSetting.AlarmDatas);
        Assert.Equal((saved.alarmDataSetting.AlarmDatas[0].Guid, EventLevel.Error, true), (alarm.Guid, alarm.Alarmlevel, alarm.IsMatchAll));
        Assert.Equal(("Temperature", AlarmRule.Larger, "80"), (alarm.AlarmRules[0].SiteName, alarm.AlarmRules[0].AlarmRule, alarm.AlarmRules[0].JudgeContent));
        Directory.Delete(dir, true);
    }
}
