/*
 * Tests AlarmTrigger against hand-built rule configs, then AlarmLogic end to end. The Evaluate
 * helper wraps one rule on channel 1 in a config and evaluates it against a dictionary holding
 * only channel 1. Theories cover the comparison kinds and the array aggregates; facts cover
 * element, text and JSON access, the IsMatchAll switch with the fallback set through Init, and
 * AlarmLogic loading the shipped rules file, storing events and logging when storing fails.
 */
using Autofac;
using Bridavel.Alarm.Logic;
using Scada.Data.Models.EventLogDomain;
using Scada.Log;
using Scada.Server.AlarmRulesData;
using Scada.Server.Enums;
using Scada.Server.Interfaces;
using static Bridavel.Server.Tests.TestData;

namespace Bridavel.Server.Tests;

public class AlarmTests
{
    /// <summary>
    /// index defaults to -1 for tests that pick no array element; content and property stay null
    /// unless a test sets them.
    /// </summary>
    private static bool Evaluate(object value, AlarmRule rule, string judge, RuleContentType? content = null,
        string property = null, int index = -1)
    {
        var config = new AlarmDataConfig
        {
            AlarmRules = [new() { CnlID = 1, AlarmRule = rule, JudgeContent = judge, RuleContentType = content,
                PropertyName = property, ArrayIndex = index }]
        };
        return new AlarmTrigger(config).Evaluate(new Dictionary<int, Scada.Data.Models.CnlData> { [1] = Value(value) });
    }

    /// <summary>
    /// Values come in as double, long, bool or string and are compared with the judge text: 3 NotIn
    /// "1,2" is true, yet NotIn and Larger with an empty judge are both false.
    /// </summary>
    [Theory]
    [InlineData(5.0, AlarmRule.Eq, "5", true)]
    [InlineData(5.0, AlarmRule.Neq, "5", false)]
    [InlineData(5L, AlarmRule.Larger, "4", true)]
    [InlineData(5L, AlarmRule.Less, "4", false)]
    [InlineData(5.0, AlarmRule.EqLarger, "5", true)]
    [InlineData(5.0, AlarmRule.EqLess, "4.5", false)]
    [InlineData(true, AlarmRule.True, null, true)]
    [InlineData(true, AlarmRule.False, null, false)]
    [InlineData("b", AlarmRule.In, "'a','b'", true)]
    [InlineData(3L, AlarmRule.In, "1,2", false)]
    [InlineData(3L, AlarmRule.NotIn, "1,2", true)]
    [InlineData(3L, AlarmRule.NotIn, "", false)]
    [InlineData(5.0, AlarmRule.Larger, "", false)]
    public void RuleKinds_CompareItemValue(object value, AlarmRule rule, string judge, bool expected)
    {
        Assert.Equal(expected, Evaluate(value, rule, judge));
    }

    /// <summary>
    /// Over [1, 2, 3]: average 2, sum 6, max 3, length 3 all match, while the minimum is 1, so Eq
    /// "2" is false.
    /// </summary>
    [Theory]
    [InlineData(RuleContentType.ArrayAverageValue, "2", true)]
    [InlineData(RuleContentType.ArraySumValue, "6", true)]
    [InlineData(RuleContentType.ArrayMaxValue, "3", true)]
    [InlineData(RuleContentType.ArrayMinValue, "2", false)]
    [InlineData(RuleContentType.ArrayLength, "3", true)]
    public void ContentTypes_AggregateArrays(RuleContentType content, string judge, bool expected)
    {
        Assert.Equal(expected, Evaluate(new[] { 1.0, 2.0, 3.0 }, AlarmRule.Eq, judge, content));
    }

    [Fact]
    public void ContentTypes_ReadElementsTextAndJson()
    {
        // Index 1 picks 9 from {4, 9}; "hello" has 5 characters; the path a.b[1] selects 8, which
        // is larger than 7.
        Assert.True(Evaluate(new long[] { 4, 9 }, AlarmRule.Eq, "9", index: 1));
        Assert.True(Evaluate("hello", AlarmRule.Eq, "5", RuleContentType.StringCharacterCount));
        Assert.True(Evaluate(System.Text.Json.JsonDocument.Parse("{\"a\":{\"b\":[7,8]}}").RootElement,
            AlarmRule.Larger, "7", property: "a.b[1]"));
        // A property path that is absent makes the rule false; no exception is expected.
        Assert.False(Evaluate(System.Text.Json.JsonDocument.Parse("{\"a\":1}").RootElement,
            AlarmRule.Eq, "1", property: "missing"));
    }

    [Fact]
    public void MatchAll_NeedsEveryRule_OtherwiseAnyOne()
    {
        // Channel 1 (10.0) passes Larger 5 and channel 2 (1.0) fails it, so match-all is false and
        // any-one is true.
        var values = new Dictionary<int, Scada.Data.Models.CnlData> { [1] = Value(10.0), [2] = Value(1.0) };
        AlarmDataConfig Config(bool all) => new()
        {
            IsMatchAll = all,
            AlarmRules =
            [
                new() { CnlID = 1, AlarmRule = AlarmRule.Larger, JudgeContent = "5" },
                new() { CnlID = 2, AlarmRule = AlarmRule.Larger, JudgeContent = "5" }
            ]
        };

        Assert.False(new AlarmTrigger(Config(true)).Evaluate(values));
        Assert.True(new AlarmTrigger(Config(false)).Evaluate(values));
        // a channel missing from the slice is fetched from the current data
        Assert.False(new AlarmTrigger(Config(false)).Init(_ => null).Evaluate(new Dictionary<int, Scada.Data.Models.CnlData> { [1] = Value(10.0) }));
        // Compared with the line above, only the value fetched for channel 2 changes, yet the
        // result turns true, so a null fetch makes the whole any-one evaluation false even though
        // channel 1 passes.
        Assert.True(new AlarmTrigger(Config(false)).Init(_ => Value(1.0)).Evaluate(new Dictionary<int, Scada.Data.Models.CnlData> { [1] = Value(10.0) }));
    }

    [Fact]
    public async Task AlarmLogic_LoadsShippedRulesFile_AndStoresEvents()
    {
        // Channel 101 is named "Temperature"; that name is what appears in the stored event's
        // description.
        var context = new TestServerContext((101, "Temperature"));
        using var container = ServerContainer(TempDirs());
        var events = container.Resolve<IEventCenterFacade>();
        var logFile = Path.Combine(Path.GetTempPath(), $"bridavel-{Guid.NewGuid():N}.log");
        var logic = new AlarmLogic(new(() => context), new AlarmRulesDataServer(), new(() => events), new LogFile(logFile));
        // Started before any slice is processed; the context's AppDirs point at the output
        // directory whose Config folder holds the shipped rules.
        logic.OnServiceStart();

        // 20.0 raises no event, while 90.5 below raises exactly one Warning alarm.
        logic.OnCurrentDataProcessing(Slice(DateTime.UtcNow, (101, 20.0)));
        Assert.Equal(0, (await events.QueryAsync(new())).Total);

        logic.OnCurrentDataProcessing(Slice(DateTime.UtcNow, (101, 90.5)));
        var evt = Assert.Single((await events.QueryAsync(new())).Items);
        Assert.Equal("High temperature: Temperature:90.5", evt.Description);
        Assert.Equal(EventType.Alarm, evt.EventType);
        Assert.Equal(EventLevel.Warning, evt.EventLevel);

        // an event store that fails the add leaves a log line
        container.Dispose();
        logic.OnCurrentDataProcessing(Slice(DateTime.UtcNow, (101, 95.0)));
        Assert.Contains("Failed while storing event", File.ReadAllText(logFile));
    }
}
