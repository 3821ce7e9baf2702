using System.Net.WebSockets;

namespace LiveData.Engine.Interfaces;
/// <summary>
/// 连接管理器接口
/// </summary>
public interface IConnectionManager
{
    /// <summary>
    /// 添加 WebSocket 连接
    /// </summary>
    /// <param name="socket">WebSocket对象</param>
    /// <param name="sessionId">连接ID</param>
    /// <param name="viewId">视图ID</param>
    Task AddSocketAsync(WebSocket socket, string sessionId, string? viewId = null);

    /// <summary>
    /// 移除 WebSocket 连接
    /// </summary>
    /// <param name="socket">WebSocket对象</param>
    Task RemoveSocketAsync(WebSocket socket);
    
    /// <summary>
    /// 移除 WebSocket 连接
    /// </summary>
    /// <param name="sessionId">连接ID</param>
    Task RemoveSocketAsync(string sessionId);

    /// <summary>
    /// 向指定视图发送消息
    /// </summary>
    Task BroadcastToViewIdAsync(string viewId, string message);
    
    /// <summary>
    /// 清空连接
    /// </summary>
    Task ClearSocketAsync();
}
