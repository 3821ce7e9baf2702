// Stand-in for the FreeSql ORM: the builder, IFreeSql and the database access behind them, handed on to
// linq2db over Microsoft.Data.Sqlite, Npgsql and MySqlConnector.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Reflection;
using FreeSql;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.Mapping;

namespace FreeSql
{
    public enum DataType
    {
        MySql,
        PostgreSQL,
        Sqlite
    }

    public class FreeSqlBuilder
    {
        private DataType dataType;
        private string connectionString;
        private bool autoSyncStructure;

        public FreeSqlBuilder UseConnectionString(DataType dataType, string connectionString)
        {
            this.dataType = dataType;
            this.connectionString = connectionString;
            return this;
        }

        /// <summary>
        /// Creates missing tables when an entity is first written or read.
        /// </summary>
        public FreeSqlBuilder UseAutoSyncStructure(bool value)
        {
            autoSyncStructure = value;
            return this;
        }

        public IFreeSql Build() => new FreeSqlOrm(dataType, connectionString, autoSyncStructure);
    }

    /// <summary>
    /// One database: entity mapping, table bookkeeping and the connection each command runs on.
    /// </summary>
    internal class FreeSqlOrm : IFreeSql
    {
        private DataOptions options;
        private readonly ConcurrentDictionary<Type, TableInfo> tables = new();
        private readonly HashSet<Type> mapped = [];
        private readonly ConcurrentDictionary<string, bool> knownTables = new(StringComparer.OrdinalIgnoreCase);

        public FreeSqlOrm(DataType dataType, string connectionString, bool autoSync)
        {
            DataType = dataType;
            AutoSync = autoSync;
            // Timestamps of any kind are written as given, as to a plain timestamp column.
            if (dataType == DataType.PostgreSQL)
                AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
            // The pool sizes are FreeSql's own settings, which the SQLite provider does not know.
            if (dataType == DataType.Sqlite)
                connectionString = string.Join(";", connectionString.Split(';')
                    .Where(p => !p.Trim().StartsWith("Min Pool Size", StringComparison.OrdinalIgnoreCase)
                        && !p.Trim().StartsWith("Max Pool Size", StringComparison.OrdinalIgnoreCase)));
            string provider = dataType switch
            {
                DataType.Sqlite => ProviderName.SQLiteMS,
                DataType.PostgreSQL => ProviderName.PostgreSQL,
                _ => ProviderName.MySql
            };
            options = new DataOptions()
                .UseConnectionString(provider, connectionString)
                .UseTracing(TraceLevel.Info, OnTrace);
            CodeFirst = new CodeFirst(this);
            DbFirst = new DbFirst(this);
        }

        public DataType DataType { get; }
        public bool AutoSync { get; }
        public CodeFirst CodeFirst { get; }
        public DbFirst DbFirst { get; }
        public Aop Aop { get; } = new();
        public GlobalFilter GlobalFilter { get; } = new();

        public SqlSelect<T> Select<T>() where T : class => new(this, null);
        public SqlInsert<T> Insert<T>(T source) where T : class => new(this, null, [source]);
        public SqlUpdate<T> Update<T>() where T : class => new(this, null);
        public SqlInsertOrUpdate<T> InsertOrUpdate<T>() where T : class => new(this, null);
        public SqlDelete<T> Delete<T>() where T : class => new(this, null);
        public Repository<T> GetRepository<T>() where T : class => new(this, null);
        public UnitOfWork CreateUnitOfWork() => new(this);

        /// <summary>
        /// Connections come from the providers' pools per command, so nothing is held here.
        /// </summary>
        public void Dispose()
        {
        }

        private void OnTrace(TraceInfo info)
        {
            if (info.TraceInfoStep == TraceInfoStep.AfterExecute && info.Command != null)
                Aop.OnCommandAfter(this, info.Command, (long)(info.ExecutionTime?.TotalMilliseconds ?? 0));
        }

        internal DataConnection Open() => new(options);

        /// <summary>
        /// Runs an action on the unit of work's connection, or on a new one that is closed after it.
        /// </summary>
        internal TResult Run<TResult>(UnitOfWork uow, Func<DataConnection, TResult> action)
        {
            if (uow != null)
                return action(uow.Connection);
            using var db = Open();
            return action(db);
        }

        /// <summary>
        /// Gets the entity's table description, read from its attributes the first time.
        /// </summary>
        internal TableInfo Info(Type type) => tables.GetOrAdd(type, t => new TableInfo(t));

        /// <summary>
        /// Gets the described entity for use in a command, passing its description on to linq2db once.
        /// </summary>
        internal TableInfo Mapped(Type type)
        {
            TableInfo info = Info(type);
            lock (mapped)
            {
                if (mapped.Add(type))
                {
                    // A schema that connections have used takes no more mappings, so a new one gets them all.
                    var schema = new MappingSchema();
                    foreach (var t in mapped)
                        Info(t).Map(new FluentMappingBuilder(schema));
                    options = options.UseMappingSchema(schema);
                }
            }
            return info;
        }

        internal List<string> ListTables(DataConnection db)
        {
            string sql = DataType switch
            {
                DataType.Sqlite => "SELECT name FROM sqlite_master WHERE type = 'table'",
                DataType.PostgreSQL => "SELECT table_name FROM information_schema.tables WHERE table_schema = current_schema()",
                _ => "SELECT table_name FROM information_schema.tables WHERE table_schema = DATABASE()"
            };
            return db.Query<string>(sql).ToList();
        }

        internal string Quote(string name) => DataType == DataType.MySql ? $"`{name}`" : $"\"{name}\"";

        /// <summary>
        /// Creates the table and its indexes when it does not exist.
        /// </summary>
        internal void EnsureTable(DataConnection db, TableInfo info, string tableName)
        {
            if (knownTables.ContainsKey(tableName))
                return;
            lock (knownTables)
            {
                if (!knownTables.ContainsKey(tableName) && !ListTables(db).Contains(tableName, StringComparer.OrdinalIgnoreCase))
                    CreateTable(db, info, tableName);
                knownTables[tableName] = true;
            }
        }

        private void CreateTable(DataConnection db, TableInfo info, string tableName)
        {
            typeof(FreeSqlOrm).GetMethod(nameof(CreateTableOf), BindingFlags.NonPublic | BindingFlags.Static)
                .MakeGenericMethod(info.Type).Invoke(null, [db, tableName]);
            foreach (var (name, fields, unique) in info.Indexes)
            {
                string columns = string.Join(", ", fields.Split(',').Select(f => f.Trim().Split(' '))
                    .Select(f => Quote(f[0]) + (f.Length > 1 ? " " + f[1] : "")));
                db.Execute($"CREATE {(unique ? "UNIQUE " : "")}INDEX {Quote(name.Replace("{tablename}", tableName))} " +
                    $"ON {Quote(tableName)} ({columns})");
            }
        }

        private static void CreateTableOf<T>(DataConnection db, string tableName) where T : class =>
            db.CreateTable<T>(tableName);

        /// <summary>
        /// Gets the tables a query or a filtered command reads: every existing split table of a split
        /// entity, otherwise its one table.
        /// </summary>
        internal List<string> TablesToRead(DataConnection db, TableInfo info)
        {
            if (info.AsTableImpl == null)
            {
                if (AutoSync)
                    EnsureTable(db, info, info.Name);
                return [info.Name];
            }
            var names = ListTables(db).Where(info.AsTableImpl.IsMatch).ToList();
            if (names.Count == 0)
            {
                // With no split table yet, the current one stands for all.
                string current = info.AsTableImpl.GetTableNameByColumnValue(DateTime.Now);
                if (AutoSync)
                    EnsureTable(db, info, current);
                names.Add(current);
            }
            return names;
        }

        /// <summary>
        /// Gets one table's rows that meet every condition.
        /// </summary>
        internal IQueryable<T> Filtered<T>(DataConnection db, string tableName, IEnumerable<Expression<Func<T, bool>>> wheres)
            where T : class =>
            wheres.Aggregate((IQueryable<T>)db.GetTable<T>().TableName(tableName), (q, w) => q.Where(w));

        /// <summary>
        /// Writes each entity to its table, all in one transaction; the tables are made before it starts.
        /// </summary>
        internal int WriteEach<T>(UnitOfWork uow, IEnumerable<T> entities, Func<DataConnection, TableInfo, T, string, int> write)
            where T : class
        {
            var info = Mapped(typeof(T));
            return Run(uow, db =>
            {
                var rows = entities.Select(e => (Entity: e, Table: TableToWrite(db, info, e))).ToList();
                using var tx = uow == null && rows.Count > 1 ? db.BeginTransaction() : null;
                int count = rows.Sum(r => write(db, info, r.Entity, r.Table));
                tx?.Commit();
                return count;
            });
        }

        /// <summary>
        /// Gets the table an entity is written to, created first when auto-sync is on.
        /// </summary>
        internal string TableToWrite(DataConnection db, TableInfo info, object entity)
        {
            string name = info.TableFor(entity);
            if (AutoSync)
                EnsureTable(db, info, name);
            return name;
        }
    }
}

/// <summary>
/// A database as the product uses it.
/// </summary>
public interface IFreeSql : IDisposable
{
    SqlSelect<T> Select<T>() where T : class;
    SqlInsert<T> Insert<T>(T source) where T : class;
    SqlUpdate<T> Update<T>() where T : class;
    SqlInsertOrUpdate<T> InsertOrUpdate<T>() where T : class;
    SqlDelete<T> Delete<T>() where T : class;
    CodeFirst CodeFirst { get; }
    DbFirst DbFirst { get; }
    Aop Aop { get; }
    GlobalFilter GlobalFilter { get; }
    Repository<T> GetRepository<T>() where T : class;
    UnitOfWork CreateUnitOfWork();
}
