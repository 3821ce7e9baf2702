/*
 * Runs the user service on a temporary SQLite file that the context seeds from a JSON file of the
 * same name, holding one admin user with ID 1.
 */
using DataBaseStorage;
using Microsoft.Data.Sqlite;
using QualeNia.Services;
using Scada.Data.Entities;

namespace Scada.Extension.Tests;

public class UserServiceTests
{
    [Fact]
    public async Task Users_FoundAddedUpdatedAndSoftDeleted()
    {
        string file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "StaticData.db");
        File.WriteAllText(Path.ChangeExtension(file, ".json"), """{"User":[{"UserID":1,"Name":"admin","Enabled":true,"RolesStr":"1"}]}""");
        var service = new UserService(new StaticDataContext(file));
        await service.SubmitPageAsync([.. Enumerable.Range(100, 3).Select(i => new User { ID = i, Name = "op" + i, Enabled = true, Roles = [1] })]);

        // Page 1 of size 2 with the filter op gives the first two inserted users.
        var found = (await service.Query(1, 2, "op")).Items;
        Assert.Equal([100, 101], found.Select(x => x.ID));
        User admin = (await service.Query(1, 10)).Items[0];
        foreach (User user in new[] { admin, found[0] })
            (user.Name, user.Descr, user.Enabled, user.Roles) = ("renamed", "changed", false, [2]);
        // Admin and user 100 get the same edits, and admin and user 101 are also marked for
        // deletion.
        await service.SubmitPageAsync(deleteItems: [admin, found[1]], updateItems: [admin, found[0]]);

        var users = (await service.Query(1, 10)).Items;
        // User 101 is gone, but admin stays and only its description changes; user 100 keeps its
        // name while its description, enabled flag and roles change, with the roles stored as
        // text.
        Assert.Equal([1, 100, 102], users.Select(x => x.ID));
        Assert.Equal(("admin", "changed", true, "1"), (users[0].Name, users[0].Descr, users[0].Enabled, users[0].RolesStr));
        Assert.Equal(("op100", "changed", false, "2"), (users[1].Name, users[1].Descr, users[1].Enabled, users[1].RolesStr));
    }

    [Fact]
    public async Task Submit_FailingUpdateKeepsNoInsert()
    {
        string file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "StaticData.db");
        File.WriteAllText(Path.ChangeExtension(file, ".json"), """{"User":[{"UserID":1,"Name":"admin","Enabled":true,"RolesStr":"1"}]}""");
        var service = new UserService(new StaticDataContext(file));
        using (var db = new SqliteConnection($"Data Source={file}"))
        {
            db.Open();
            // The trigger aborts any update of Descr, and its connection is closed before the
            // service runs.
            new SqliteCommand("""CREATE TRIGGER NoDescr BEFORE UPDATE OF Descr ON "User" BEGIN SELECT RAISE(ABORT, 'refused'); END""", db).ExecuteNonQuery();
        }
        User admin = (await service.Query(1, 10)).Items[0];
        admin.Descr = "changed";

        await Assert.ThrowsAnyAsync<Exception>(() => service.SubmitPageAsync([new User { ID = 100, Name = "op100" }], updateItems: [admin]));
        // The insert of user 100 is not kept after the update fails, so only admin remains.
        Assert.Equal([1], (await service.Query(1, 10)).Items.Select(x => x.ID));
    }
}
