using DrvLocalPersister.Shared;
using FreeSql;
using MoreLinq;
using System.Collections.Concurrent;
using System.Linq.Expressions;

/// <summary>
/// Owns one FreeSql instance over a single SQLite file. Init must run before any query, and Dispose
/// releases the connection pool.
/// </summary>
public class DataSourceContext : IDisposable
{
    private readonly string _dbPath;
    private IFreeSql _freeSql;

    public DataSourceContext(string dbPath)
    {
        _dbPath = dbPath;
    }

    public DataSourceContext Init()
    {
        _freeSql = new FreeSqlBuilder()
    .UseConnectionString(DataType.Sqlite, $"Data Source={_dbPath};Pooling=true;Min Pool Size=1;")
    .UseAutoSyncStructure(true)
    .Build();
        _freeSql.GlobalFilter.Apply<DataPoint>(
            name: "IsDeleted",                 // 自定义过滤器名称
            expression: x => x.IsDeleted == false, // 过滤条件
            isDefault: false                    // 是否默认启用
        );

        // Configure the DataPoint entity
        _freeSql.CodeFirst.ConfigEntity<DataPoint>(x =>
        {
            // Configure primary key
            x.Property(p => p.Id)
             .IsPrimary(true)
             .IsIdentity(true);
            // When the table is created, Id is laid out as the first column and IsDeleted as the
            // last.
            x.Property(p => p.Id).Position((short)1);

            x.Property(p => p.IsDeleted).Position((short)-1);

            // Configure DateTime semantics
            x.Property(p => p.LastUpdate)
             .ServerTime(DateTimeKind.Utc); // Store as UTC time

            // Ignore INotifyDataErrorInfo-related properties
            x.Property(p => p.HasErrors)
             .IsIgnore(true);
            x.Property(p => p.Errors)
             .IsIgnore(true);
        });

        // Synchronize database structure
        _freeSql.CodeFirst.SyncStructure<DataPoint>();
        // Returns this so construction and setup chain as new DataSourceContext(path).Init().
        return this;
    }

    public void Dispose()
    {
        _freeSql?.Dispose();
    }

    /// <summary>
    /// With no limit, every row not flagged deleted is returned. With a limit, only those whose
    /// LastUpdate is later than it are returned.
    /// </summary>
    public async Task<List<DataPoint>> SelectAllAsync(DateTime? timelimit = null)
    {
        // The IsDeleted filter is not enabled by default, so deleted rows are left out here: the
        // driver neither publishes them nor the admin view lists them again after a delete.
        var result = _freeSql.GetRepository<DataPoint>().Select.Where(x => !x.IsDeleted);
        if (timelimit.HasValue)
        {
            result = result.Where(x => x.LastUpdate > timelimit);
        }
        return result.ToList();
    }

    public async Task<bool> UpdateByCodeAsync(int id, string valueString)
    {
        try
        {
            // Update via FreeSql
            var repo = _freeSql.GetRepository<DataPoint>();
            // The stub is attached before Value is assigned, so the repository's snapshot holds
            // only the Id. The update then writes just the changed Value column instead of
            // overwriting every column with empty values.
            var uptarget = new DataPoint { Id = id };
            repo.Attach(uptarget);
            uptarget.Value = valueString;
            await repo.UpdateAsync(uptarget);

            return true;
        }
        catch (Exception ex)
        {
            // Any failure, including a database error, is reported as false, and the caller logs
            // it.
            return false;
        }
    }

    public async Task SaveDataAsync(List<DataPoint> entities)
    {
        using var unw = _freeSql.CreateUnitOfWork();

        var repo = unw.GetRepository<DataPoint>();
        repo.UnitOfWork.Commit();
        // Replaces the whole table: every row is removed and the given list is inserted, and both
        // steps are committed by unw.Commit.
        repo.Delete(x => true);
        repo.Insert(entities);

        unw.Commit();
    }

    public async Task UpdatePageAsync(List<DataPoint>? add = null, List<DataPoint>? update = null, List<DataPoint>? delete = null)
    {
        using var unw = _freeSql.CreateUnitOfWork();

        var repo = unw.GetRepository<DataPoint>();
        if (add?.Any() == true)
        {
            // Incoming ids are discarded so the identity column assigns new ones.
            add.ForEach(x => x.Id = 0);
            // An added point with no value starts from its Default.
            add.Where(x => string.IsNullOrEmpty(x.Value)).ForEach(x => x.Value = x.Default);
            // A point with no Default takes its value as Default.
            add.ForEach(x =>
            {
                if (string.IsNullOrEmpty(x.Default))
                    x.Default = x.Value;
            });
            await repo.InsertAsync(add);
        }

        if (delete?.Any() == true)
        {
            var targets = delete.Select(x => x.Id);
            // Deletion only flags rows as IsDeleted. The rows stay in the table, so their ids are
            // not handed out again.
            await repo.UpdateDiy.Set(x => x.IsDeleted, true).Where(x => targets.Contains(x.Id)).ExecuteAffrowsAsync();
        }

        if (update?.Any() == true)
        {
            update.Where(x => string.IsNullOrEmpty(x.Value)).ForEach(x => x.Value = x.Default);
            update.ForEach(x =>
            {
                if (string.IsNullOrEmpty(x.Default))
                    x.Default = x.Value;
            });
            // LastUpdate is left out so a page edit does not overwrite the stored timestamp.
            await repo.UpdateDiy.SetSource(update).IgnoreColumns(x => x.LastUpdate).ExecuteAffrowsAsync();
        }

        // Inserts, deletions and updates are committed together in one unit of work; on an error
        // disposing it rolls them back and frees its connection.
        unw.Commit();
    }
}
