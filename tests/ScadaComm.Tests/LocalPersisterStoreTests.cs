/*
 * Checks the LocalPersister point store that the admin view writes and the driver reads. Each test
 * opens a DataSourceContext on a fresh temporary file, saves a page of adds, updates or deletes
 * with UpdatePageAsync, and reads the result back with SelectAllAsync. It shows that one page can
 * update and delete at once, that channel prototypes follow the remaining points, and that an
 * empty Default does not wipe a point's Value.
 */
using DrvLocalPersister.Common;
using DrvLocalPersister.Shared;
using Scada.Transport;

namespace ScadaComm.Tests;

/// <summary>
/// The point file as the LocalPersister admin view saves a page of edits and the driver reads it.
/// </summary>
public class LocalPersisterStoreTests
{
    [Fact]
    public async Task SavedPage_UpdatesPoints_AndDeletedPointsLeaveListAndChannels()
    {
        using var context = new DataSourceContext(Path.GetTempFileName()).Init();
        await context.UpdatePageAsync(add: [new DataPoint { Name = "A", DataType = PayloadType.INT64, Default = "1" },
            new DataPoint { Name = "B", DataType = PayloadType.DOUBLE, Default = "2.5" }]);
        // Reading back gives the points their Ids, which the update and delete below need.
        List<DataPoint> points = await context.SelectAllAsync();
        DataPoint b = points.Single(p => p.Name == "B");
        b.Value = "3.5";

        // One page carries both the edited B and the deletion of A.
        await context.UpdatePageAsync(update: [b], delete: [points.Single(p => p.Name == "A")]);

        List<DataPoint> saved = await context.SelectAllAsync();
        DataPoint point = Assert.Single(saved);
        Assert.Equal(("B", "3.5"), (point.Name, point.Value));
        // A tag code is the point Id padded to four digits, for example Id 2 gives "0002"; only B
        // is left to produce one.
        Assert.Equal(b.Id.ToString("D4"), Assert.Single(saved.GetCnlPrototypes()).TagCode);
    }

    [Fact]
    public async Task PointWithValueButNoDefault_KeepsValue_WhenAddedAndUpdated()
    {
        using var context = new DataSourceContext(Path.GetTempFileName()).Init();
        // The point has a Value but no Default, and the added value must survive.
        await context.UpdatePageAsync(add: [new DataPoint { Name = "A", DataType = PayloadType.INT64, Value = "4" }]);
        DataPoint point = Assert.Single(await context.SelectAllAsync());
        Assert.Equal("4", point.Value);

        (point.Value, point.Default) = ("5", "");
        // An empty Default on update must not override the new Value "5".
        await context.UpdatePageAsync(update: [point]);
        Assert.Equal("5", Assert.Single(await context.SelectAllAsync()).Value);
    }
}
