/*
 * Creates FreeSql connections for the summary tables and returns them by entity name,
 * "HourSummary" or "MinuteSummary". The dictionary is built lazily on the first Get or GetAll, so
 * the constructor touches no database. Lazy's default mode caches a thrown exception, so a failed
 * build is rethrown on every later call. SQLite gets a separate database file per entity, while
 * MySQL and PostgreSQL share one instance under both keys. Each distinct instance syncs its table
 * structure and logs every command with its duration.
 */
using FreeSql;
using FreeSql.DataAnnotations;
using MoreLinq;
using Scada.Log;
using Scada.Server;
using Scada.Server.DataStorage;
using Scada.Server.Models;
using System.IO;
using System.Linq.Expressions;
using Bridavel.DatabaseSink.Entities;
using Bridavel.DatabaseSink.Infrastructure;
using Bridavel.DatabaseSink.Interfaces;
using Bridavel.DatabaseSink.Services;
using Bridavel.DatabaseSink.Utils;
#nullable enable

namespace Bridavel.DatabaseSink;
/// <summary>
/// FreeSql 实例管理器
/// - 根据全局开关缓存所有 IFreeSql 实例
/// - 获取时无需传参，直接返回缓存项
/// </summary>
class FreeSqlManager : IFreeSqlManager
{
    DatabaseSinkOptions options;
    ServerDirs serverDirs;
    ILog log;
    public FreeSqlManager(DatabaseSinkOptions options, ServerDirs dirs, ILog log)
    {
        this.options = options;
        this.serverDirs = dirs;
        this.log = log;
        // Build is deferred to first access, so option errors such as a null options value or
        // unsupported type surface there, not in the constructor.
        _dict = new(() => Build(this.options, serverDirs, this.log));
    }

    /// <summary>全局实例字典</summary>
    readonly Lazy<Dictionary<string, IFreeSql>> _dict;
    // 构建函数
    Dictionary<string, IFreeSql> Build(DatabaseSinkOptions options, ServerDirs dirs, ILog log)
    {
        Dictionary<string, IFreeSql> sqlDict = [];
        if (options == null)
            throw new ArgumentNullException(nameof(options));

        // 根据数据库类型构建 IFreeSql 实例
        switch (options.DbType)
        {
            case DatabaseType.SQLite:
                // Two SQLite files, one per entity, so each table lives in its own file database.
                sqlDict[nameof(HourSummary)] = SqLiteBuild(nameof(HourSummary), options, dirs.InstanceDir);
                sqlDict[nameof(MinuteSummary)] = SqLiteBuild(nameof(MinuteSummary), options, dirs.InstanceDir);
                break;

            // A missing port falls back to the MySQL default 3306.
            case DatabaseType.MySql:
                // MySQL and PostgreSQL share one IFreeSql instance under both keys; the hooks below
                // are attached once per instance.
                sqlDict[nameof(HourSummary)] = sqlDict[nameof(MinuteSummary)] =new FreeSqlBuilder()
                    .UseConnectionString(DataType.MySql, ConnectionStringHelper.BuildMySqlConnection(
                        new DatabaseParameters(options.DataBaseName, options.Address, options.Port ?? 3306, options.UserName, options.Password)))
                    .UseAutoSyncStructure(true)
                    .Build();
                break;

            // A missing port falls back to the PostgreSQL default 5432.
            case DatabaseType.PgSql:
                sqlDict[nameof(HourSummary)] = sqlDict[nameof(MinuteSummary)]=new FreeSqlBuilder()
                 .UseConnectionString(DataType.PostgreSQL, ConnectionStringHelper.BuildPgSqlConnection(
                     new DatabaseParameters(options.DataBaseName, options.Address, options.Port ?? 5432, options.UserName, options.Password)))
                 .UseAutoSyncStructure(true)
                 .Build();
                break;
            default:
                // Any other DbType aborts the build, and with it every later Get.
                throw new NotSupportedException($"不支持的数据库类型: {options.DbType}");
        }
        // Structure sync runs once at build time; for a shared MySQL or PostgreSQL instance both
        // tables end up in the same database.
        sqlDict[nameof(HourSummary)].CodeFirst.SyncStructure<HourSummary>();
        sqlDict[nameof(MinuteSummary)].CodeFirst.SyncStructure<MinuteSummary>();
        sqlDict.Values.Distinct().ForEach(x =>
        {
            x.Aop.CommandAfter += (_, e) =>
            {
                // Commands taking 1000 ms or longer log as warnings, e.g. 1500 ms; shorter ones,
                // e.g. 40 ms, log at debug level.
                if (e.ElapsedMilliseconds >= 1000) log?.WriteWarning($"SQL[{e.ElapsedMilliseconds}ms]: {e.Command.CommandText}");
                else log?.Debug($"SQL[{e.ElapsedMilliseconds}ms]: {e.Command.CommandText}");
            };
        });
        return sqlDict;
    }
    IFreeSql SqLiteBuild(string typeName, DatabaseSinkOptions options, string dataDir)
    {
        var dataDirInfo = new DirectoryInfo(dataDir);
        // Files go in a "Data" folder beside the instance directory, created if absent.
        var dir = dataDirInfo.Parent.CreateSubdirectory("Data");
        // The database name is the project name followed by "_" and the entity name.
        var connectionString = ConnectionStringHelper.BuildSQLiteConnection(new EmbeddedParameters(options.ProjectName + "_" + typeName, dir.FullName));
        return new FreeSqlBuilder()
              .UseConnectionString(DataType.Sqlite, connectionString)
              .UseAutoSyncStructure(true)
              .Build();
    }
    #region IFreeSqlManager 接口实现

    /// <summary>通过 key 获取实例</summary>
    public IFreeSql Get(string key)
    {
        // Only the two entity names are keys, so Get<T> works only for HourSummary and
        // MinuteSummary; any other key throws.
        if (!_dict.Value.TryGetValue(key, out var fsql))
            throw new KeyNotFoundException("No IFreeSql registered for key: " + key);
        return fsql;
    }

    /// <summary>通过类型名获取实例</summary>
    public IFreeSql Get<T>() where T : class => Get(typeof(T).Name);

    /// <summary>获取全部实例（只读）</summary>
    public IReadOnlyDictionary<string, IFreeSql> GetAll() => _dict.Value;

    #endregion
}
