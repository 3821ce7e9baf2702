/*
 * Tests the event center taken from the shared server container. Events added with AddAsync land
 * in one SQLite table per month of trigger time in the project's event file, QueryAsync filters
 * and pages across those tables, and ReadSinceAsync and ReadRecentAsync return events after a
 * given event id.
 */
using Autofac;
using Microsoft.Data.Sqlite;
using Scada.Data.Models.EventLogDomain;
using Scada.Server.Interfaces;
using static Bridavel.Server.Tests.TestData;

namespace Bridavel.Server.Tests;

public class EventCenterTests
{
    /// <summary>
    /// 23:00 on the last day of August, so event 0 falls in August and events 1 to 3 in September.
    /// </summary>
    private static readonly DateTime T0 = new(2025, 8, 31, 23, 0, 0, DateTimeKind.Utc);

    private static EventLog Event(int hour, EventLevel level, string source, string status = "Open") => new()
    {
        EventType = EventType.Alarm, EventLevel = level, TriggerTime = T0.AddHours(hour),
        Source = source, EventStatus = status, Description = $"event {hour}"
    };

    [Fact]
    public async Task AddAsync_StoresInMonthlyTables_QueryAsyncFiltersAndPages()
    {
        var dirs = TempDirs();
        using var container = ServerContainer(dirs);
        var center = container.Resolve<IEventCenterFacade>();
        await center.AddAsync(Event(0, EventLevel.Warning, "A"));
        await center.AddAsync(Event(1, EventLevel.Error, "B"));
        await center.AddAsync(Event(2, EventLevel.Error, "A", "Closed"));
        await center.AddAsync(Event(3, EventLevel.Info, "A"));

        using var db = new SqliteConnection($"Data Source={Path.Combine(dirs.DataDir, "prj_eventlog.db")}");
        db.Open();
        // ESCAPE '!' makes the underscore literal instead of a one-character wildcard.
        using var cmd = new SqliteCommand("SELECT group_concat(name) FROM sqlite_master WHERE name LIKE 'eventlog!_%' ESCAPE '!' AND type = 'table'", db);
        Assert.Equal("eventlog_202508,eventlog_202509", cmd.ExecuteScalar());

        async Task<string[]> Query(QueryEventLogRequest request) =>
            (await center.QueryAsync(request)).Items.Select(e => e.Description).ToArray();
        // Source A has events 0, 2 and 3; newest first in pages of two, page 2 holds only event 0.
        var page = await center.QueryAsync(new() { Source = "A", Desc = true, Page = 2, PageSize = 2 });
        Assert.Equal(3, page.Total);
        Assert.Equal("event 0", Assert.Single(page.Items).Description);
        Assert.Equal(["event 1", "event 2"], await Query(new() { EventLevel = EventLevel.Error }));
        Assert.Equal(["event 2"], await Query(new() { EventStatus = "Closed", EventType = EventType.Alarm }));
        Assert.Equal(["event 3"], await Query(new() { DescriptionContains = " 3 " }));
        // Both bounds are inclusive: events at hours 1 and 2 are returned.
        Assert.Equal(["event 1", "event 2"], await Query(new() { StartTriggerTime = T0.AddHours(1), EndTriggerTime = T0.AddHours(2) }));
        // A zero EventType still filters and matches none of the Alarm events.
        Assert.Empty(await Query(new() { EventType = 0 }));
    }

    [Fact]
    public async Task ReadSinceAsync_ReturnsBufferedEventsAfterCursor()
    {
        using var container = ServerContainer(TempDirs());
        var center = container.Resolve<IEventCenterFacade>();
        var ids = new List<Guid>();
        for (int i = 0; i < 3; i++)
            ids.Add(await center.AddAsync(Event(i, EventLevel.Info, "A")));

        // Cursor ids[0] yields the two later events and isInitial is false.
        var (events, isInitial) = await center.ReadSinceAsync(ids[0]);
        Assert.False(isInitial);
        Assert.Equal(ids[1..], events.Select(e => e.EventId));
        Assert.Equal([ids[2]], (await center.ReadRecentAsync(ids[1])).Select(e => e.EventId));
        // an unknown cursor gives the newest events
        (events, isInitial) = await center.ReadSinceAsync(Guid.NewGuid(), 2);
        Assert.True(isInitial);
        Assert.Equal(ids[1..], events.Select(e => e.EventId));
    }
}
