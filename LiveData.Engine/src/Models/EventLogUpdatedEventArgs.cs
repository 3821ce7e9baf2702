/*
 * Event data carrying the newest event logs and a current id to OnEventLogUpdated subscribers; it
 * does not derive from EventArgs.
 */
using Scada.Data.Models.EventLogDomain;

namespace LiveData.Engine.Models;

public class EventLogUpdatedEventArgs
{
    /// <summary>
    /// 当前数据Id
    /// </summary>
    public Guid CurrentId { get; }
    /// <summary>
    /// 最新事件日志列表
    /// </summary>
    public IReadOnlyList<EventLog> Logs { get; }
    
    public EventLogUpdatedEventArgs(Guid currentId, IReadOnlyList<EventLog> logs)
    {
        CurrentId = currentId;
        Logs = logs;
    }
}
