using Scada.Data.Models.EventLogDomain;
using LiveData.Engine.Models;

namespace LiveData.Engine.Interfaces;

/// <summary>
/// 事件日志提供程序类，用于从数据存储中获取事件日志
/// </summary>
public interface IEventLogProvider
{
    /// <summary>
    /// 当数据库中有新的事件日志时触发
    /// </summary>
    /// <remarks>
    /// 可以通过订阅该事件来实时获取最新的事件日志数据，避免轮询查询数据库
    /// </remarks>
    event EventHandler<EventLogUpdatedEventArgs>? OnEventLogUpdated;

    /// <summary>
    /// 异步查询指定ID之后的事件日志列表
    /// </summary>
    /// <param name="lastId">指定的起始日志ID，用于增量查询</param>
    /// <param name="ct">取消操作的CancellationToken</param>
    /// <returns>事件日志列表</returns>
    Task<IReadOnlyList<EventLog>> QueryAsync(Guid lastId, CancellationToken ct = default);
}
