/*
 * Generic data access for one summary entity type through the IFreeSql instance the manager
 * returns for it. Writes stamp LastUpdateTime with UTC now before saving, and the upsert matches
 * on primary key. Table creation walks each calendar day in a range, asks FreeSql's sharding for
 * that day's table name and creates the table when it is missing, logging rather than throwing on
 * failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using FreeSql;
using Scada.Data.Models;
using Serilog;
using Bridavel.DatabaseSink.Entities;
using Bridavel.DatabaseSink.Interfaces;

namespace Bridavel.DatabaseSink.Services;

internal class SummaryRepository<T> where T : SummaryBase
{
    private readonly IFreeSql _db;

    // Constructor obtains the IFreeSql instance from the manager
    public SummaryRepository(IFreeSqlManager freeSqlManager, Scada.Log.ILog log)
    {
        _db = freeSqlManager.Get<T>();
    }

    // Insert a new record
    public async Task InsertAsync(T entity)
    {
        // Set LastUpdateTime before inserting (assuming it's UTC time)
        entity.LastUpdateTime = DateTime.UtcNow;
        await _db.Insert(entity).ExecuteAffrowsAsync();
    }

    // Update an existing record
    public async Task UpdateAsync(T entity)
    {
        // Set LastUpdateTime before updating (using UTC)
        entity.LastUpdateTime = DateTime.UtcNow;
        await _db.Update<T>().SetSource(entity).ExecuteAffrowsAsync();
    }

    // Batch insert or update entities
    public async Task InsertOrUpdateAsync(IEnumerable<T> entities)
    {
        // One timestamp is shared by the whole batch, so every row in a call gets the same
        // LastUpdateTime.
        var now = DateTime.UtcNow;
        foreach (var entity in entities)
        {
            // Update sync time (assumed UTC)
            entity.LastUpdateTime = now;
        }

        // Use FreeSQL's InsertOrUpdate for batch operation.
        // This performs an upsert based on the primary key.
        await _db.InsertOrUpdate<T>()
            .SetSource(entities)
            .ExecuteAffrowsAsync();
    }

    public async Task<List<T>> GetRecentAsync(DateTime since)
    {
        return await _db.Select<T>()
            .Where(a => a.Ts >= since)
            .ToListAsync();
    }

    public async Task<List<T>> QueryAsync(Expression<Func<T, bool>> predicate, int? limit = null)
    {
        var query = _db.Select<T>().Where(predicate);

        // Without a limit, all matching rows are loaded.
        if (limit.HasValue)
            query = query.Limit(limit.Value);

        return await query.ToListAsync();
    }

    public async Task<List<T>> QueryByRangeAsync(TimeRange range, List<string> codes)
    {
        // The range is half-open, with StartTime included and EndTime excluded. A null or empty
        // codes list applies no channel filter; otherwise CnlNum is compared as a string.
        return await _db.Select<T>()
            .Where(a => a.Ts >= range.StartTime)
            .Where(a => a.Ts < range.EndTime)
            .WhereIf(codes?.Count > 0, a => codes.Contains(a.CnlNum.ToString()))
            .ToListAsync();
    }

    public async Task<int> DeleteAsync(Expression<Func<T, bool>> predicate)
    {
        return await _db.Delete<T>().Where(predicate).ExecuteAffrowsAsync();
    }

    // 尝试预先创建表（优化版本）
    public async Task TryCreateTablesForDatesAsync(int days = 1)
    {
        // Covers local today minus days through today plus days, so 1 gives three dates.
        await TryCreateTablesForDatesAsync(DateTime.Today.AddDays(-days), DateTime.Today.AddDays(days));
    }

    // 尝试预先创建表（优化版本）
    public async Task TryCreateTablesForDatesAsync(DateTime start, DateTime end)
    {
        if (start > end) (start, end) = (end, start);
        try
        {
            // 生成日期范围
            var totalDays = (end.Date - start.Date).Days;
            // Both end dates are included: the 8th to the 12th gives totalDays 4 and five dates.
            var dates = Enumerable.Range(0, totalDays + 1)
                .Select(offset => start.Date.AddDays(offset)).ToList();


            dates.ForEach(x =>
            {
                // The table name comes from T's AsTable setting for that date. Only missing tables
                // are created; existing ones are left as they are.
                var tableName = _db.CodeFirst.GetTableByEntity(typeof(T)).AsTableImpl
                    .GetTableNameByColumnValue(x, true);
                var exists = _db.DbFirst.ExistsTable(tableName, true);
                if (!exists) _db.CodeFirst.SyncStructure(typeof(T), tableName, false);
            });
        }
        catch (Exception ex)
        {
            // An error on any day ends the loop. It is logged through Serilog's static logger and
            // not rethrown, so callers carry on.
            Log.Error(ex, "TryCreateTablesForDatesAsync Failed");
        }
    }
}
