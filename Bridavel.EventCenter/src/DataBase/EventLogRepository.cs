/*
 * Stores event logs through FreeSql and reads them back as filtered, sorted pages. AddAsync gives
 * an event an id if it has none, then inserts it. QueryAsync builds one select by chaining only
 * the filters that were supplied, sorts it, then runs a count and a paged fetch on that same
 * query.
 */
using FreeSql;
using Scada.Contract.EventCenter.Dto;
using Scada.Data.Models.EventLogDomain;
using Scada.Log;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Bridavel.EventCenter.DataBase
{
    internal class EventLogRepository
    {
        private readonly IFreeSql _freeSql;
        public EventLogRepository(IFreeSql freeSql, ILog log) => _freeSql = freeSql;
        internal async Task<Guid> AddAsync(EventLog eventLog)
        {
            // An empty Guid counts as "no id", so a new one is made; either way the returned id is
            // the one stored in the row.
            if (eventLog.EventId == default)
                eventLog.EventId = Guid.NewGuid();
            await _freeSql.Insert(eventLog).ExecuteAffrowsAsync();
            return eventLog.EventId;
        }
        internal async Task<PagedResult<EventLog>> QueryAsync(QueryEventLogRequest options)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));

            // Out-of-range paging is clamped rather than rejected: Page 0 becomes 1, PageSize 0
            // becomes 1 and PageSize 5000 becomes 1000.
            var page = Math.Max(1, options.Page);
            var size = Math.Clamp(options.PageSize, 1, 1000);

            var sel = _freeSql.Select<EventLog>();

            if (options.EventType.HasValue)
            {
                var v = options.EventType.Value;
                // EventType is matched as a bit mask, not by equality: a row is kept when it
                // shares any bit with the requested value, so a request of 3 matches stored values
                // 1, 2 or 3.
                sel = sel.Where(e => ((int)e.EventType & (int)v) != 0);
            }
            if (options.EventLevel.HasValue)
            {
                var v = options.EventLevel.Value;
                sel = sel.Where(e => (int)e.EventLevel == (int)v);
            }
            if (!string.IsNullOrWhiteSpace(options.EventStatus))
                sel = sel.Where(e => e.EventStatus == options.EventStatus);

            if (!string.IsNullOrWhiteSpace(options.Source))
                sel = sel.Where(e => e.Source == options.Source);

            if (!string.IsNullOrWhiteSpace(options.DescriptionContains))
            {
                // The keyword is trimmed, so " pump " searches for "pump".
                var keyword = options.DescriptionContains.Trim();
                sel = sel.Where(e => e.Description != null && e.Description.Contains(keyword));
            }

            if (options.StartTriggerTime.HasValue)
                sel = sel.Where(e => e.TriggerTime >= options.StartTriggerTime.Value);

            if (options.EndTriggerTime.HasValue)
                sel = sel.Where(e => e.TriggerTime <= options.EndTriggerTime.Value);
            // EventId is ordered after TriggerTime so that rows with equal times keep a fixed
            // order from one page to the next.
            if (options.Desc)
                sel = sel.OrderByDescending(e=>e.TriggerTime).OrderByDescending(x => x.EventId);
            else
                sel = sel.OrderBy(e => e.TriggerTime).OrderBy(x => x.EventId);


            // The count uses the same filters before paging, so Total is every matching row, not
            // just the rows on this page.
            var total = await sel.CountAsync();
            var items = await sel.Page(page, size).ToListAsync();

            return new PagedResult<EventLog>
            {
                Total = total,
                Page = page,
                PageSize = size,
                Items = items
            };
        }
    }
}
