using DataBaseStorage;
using FreeSql;
using Scada.Data.Entities;

namespace Scada.Extension.Tests;

public class StaticDataTests
{
    private class Service(StaticDataContext context) : BaseStaticDataService<User>(context)
    {
        public Repository<User> Repo => repo;
    }

    [Fact]
    public async Task Users_PagedSoftDeletedAndUpdated()
    {
        string file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "StaticData.db");
        File.WriteAllText(Path.ChangeExtension(file, ".json"), """{"User":[{"UserID":1,"Name":"admin"}]}""");
        var service = new Service(new StaticDataContext(file));
        await service.Repo.InsertAsync(Enumerable.Range(100, 5).Select(i => new User { ID = i, Name = "u" + i, Roles = [1, 2] }));

        var page = await service.LoadPageAsync(2, 2, x => x.ID >= 100);
        Assert.Equal(5, page.Total);
        Assert.Equal([102, 103], page.Items.Select(x => x.ID));

        var ids = new List<int> { 100, 101 };
        await service.Repo.UpdateDiy.Where(x => ids.Contains(x.ID)).Set(x => x.IsDeleted, true).ExecuteAffrowsAsync();
        page.Items[0].Roles = [3];
        page.Items[0].DisplayName = "D";
        page.Items[0].Name = "not written";
        await service.Repo.UpdateDiy.SetSource(page.Items).UpdateColumns(x => new { x.RolesStr, x.DisplayName }).ExecuteAffrowsAsync();

        var users = new StaticDataContext(file).User;
        Assert.Equal([1, 102, 103, 104], users.Select(x => x.UserID));
        Assert.Equal(("u102", "D", "3"), (users[1].Name, users[1].DisplayName, users[1].RolesStr));
        Assert.Equal([1, 2], users[2].Roles);
    }
}
