using System.Text.Json;
using FreeSql;
using Scada.Data.Entities;

namespace DataBaseStorage
{
    /// <summary>
    /// The project's users and roles, kept in a SQLite file and read once when the context is made.
    /// A new database takes its first rows from the JSON file of the same name beside it, when there
    /// is one.
    /// </summary>
    public class StaticDataContext
    {
        public StaticDataContext() : this(Path.Combine(AppContext.BaseDirectory, "Storage", "StaticData.db"))
        {
        }

        public StaticDataContext(string fileName)
        {
            FileName = fileName;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
            Orm = new FreeSqlBuilder()
                .UseConnectionString(DataType.Sqlite, $"Data Source={fileName}")
                .UseAutoSyncStructure(true)
                .Build();
            // A user's key is ID (the same as UserID), kept in the UserID column; the role list is kept
            // as its text; soft-deleted users are left out of every read.
            Orm.CodeFirst.ConfigEntity<User>(e =>
            {
                e.Property(x => x.ID).IsPrimary(true).Name("UserID");
                e.Property(x => x.UserID).IsIgnore(true);
                e.Property(x => x.Roles).IsIgnore(true);
            });
            Orm.GlobalFilter.Apply<User>("SoftDelete", x => x.IsDeleted == false);

            string seedFile = Path.ChangeExtension(fileName, ".json");
            if (!Orm.Select<User>().Any() && File.Exists(seedFile))
            {
                var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(seedFile));
                Orm.GetRepository<User>().Insert(seed.User);
                Orm.GetRepository<Role>().Insert(seed.Role);
            }

            User = Orm.Select<User>().ToList();
            Role = Orm.Select<Role>().ToList();
        }

        public string FileName { get; }
        public IFreeSql Orm { get; }
        public List<User> User { get; }
        public List<Role> Role { get; }

        private class Seed
        {
            public List<User> User { get; set; } = [];
            public List<Role> Role { get; set; } = [];
        }
    }
}
