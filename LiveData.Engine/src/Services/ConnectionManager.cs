using LiveData.Engine.Extensions;
using LiveData.Engine.Interfaces;
using Scada.Extension;
using System.Collections.Concurrent;
using System.Net.WebSockets;

namespace LiveData.Engine.Services;

/// <summary>
/// Manages WebSocket subscriptions for different view IDs.
/// </summary>
internal class ConnectionManager : IConnectionManager
{
    /// <summary>
    /// Each socket is indexed both by view, for broadcasts, and by session, so closing a session
    /// can find all its sockets.
    /// </summary>
    private readonly ConcurrentDictionary<string, ConcurrentHashSet<WebSocket>> _subscriptions = new ConcurrentDictionary<string, ConcurrentHashSet<WebSocket>>();
    private readonly ConcurrentDictionary<string, ConcurrentHashSet<WebSocket>> _sessions = new ConcurrentDictionary<string, ConcurrentHashSet<WebSocket>>();
    public async Task AddSocketAsync(WebSocket socket, string sessionId, string viewId)
    {
        // The set passed to GetOrAdd is only stored when the key is new; otherwise the existing
        // set is used. The lock keeps this add out of a set that a removal has just found empty
        // and dropped.
        lock (_subscriptions)
            _subscriptions.GetOrAdd(viewId, new ConcurrentHashSet<WebSocket>()).Add(socket);
        _sessions.GetOrAdd(sessionId, new ConcurrentHashSet<WebSocket>()).Add(socket);
    }
    /// <summary>
    /// Drops the socket from every view and session, removes sets left empty and closes the socket
    /// if it is still open.
    /// </summary>
    public async Task RemoveSocketAsync(WebSocket socket)
    {
        // Remove the socket from all view subscriptions
        foreach (var (viewId, sockets) in _subscriptions)
        {
            sockets.Remove(socket);
            lock (_subscriptions)
            {
                if (sockets.IsEmpty)
                {
                    _subscriptions.TryRemove(KeyValuePair.Create(viewId, sockets));
                }
            }
        }

        // Remove the socket from all session subscriptions
        foreach (var (sessionId, sockets) in _sessions)
        {
            sockets.Remove(socket);
            if (sockets.IsEmpty)
            {
                _sessions.TryRemove(sessionId, out _);
            }
        }

        // If the socket is still open, close it.
        if (socket.State == WebSocketState.Open)
        {
            await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "Closed by server", CancellationToken.None);
        }
    }

    /// <summary>
    /// Closing a session drops each of its sockets from every view and closes those still open.
    /// </summary>
    public async Task RemoveSocketAsync(string sessionId)
    {
        // Find the sockets associated with the session
        if (_sessions.TryRemove(sessionId, out var sockets))
        {
            foreach (var socket in sockets)
            {
                // Remove socket from all view subscriptions
                foreach (var (viewId, subscribedSockets) in _subscriptions)
                {
                    subscribedSockets.Remove(socket);
                    lock (_subscriptions)
                    {
                        if (subscribedSockets.IsEmpty)
                        {
                            _subscriptions.TryRemove(KeyValuePair.Create(viewId, subscribedSockets));
                        }
                    }
                }
                // If the socket is still open, close it.
                if (socket.State == WebSocketState.Open)
                {
                    await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "Session closed by server", CancellationToken.None);
                }
            }
        }
    }

    public async Task BroadcastToViewIdAsync(string viewId, string message)
    {
        if (_subscriptions.TryGetValue(viewId, out var subscribedSockets))
        {
            foreach (var socket in subscribedSockets)
            {
                // Sockets that are not open are skipped but stay subscribed until removed.
                if (socket.State == WebSocketState.Open)
                {
                    try
                    {
                        await socket.SendMessageAsync(message);
                    }
                    catch (Exception)
                    {
                        // A failed send drops that socket everywhere, and the remaining sockets
                        // still get the message.
                        RemoveSocketAsync(socket);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Only sockets found in view subscriptions are closed. Close errors are ignored so one socket
    /// cannot stop the rest, and both indexes are then emptied.
    /// </summary>
    public async Task ClearSocketAsync()
    {
        foreach (var kvp in _subscriptions)
        {
            foreach (var socket in kvp.Value)
            {
                if (socket.State == WebSocketState.Open)
                {
                    try
                    {
                        await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "Session closed by server", CancellationToken.None);
                    }
                    catch (Exception)
                    { }
                }
            }
        }
        _sessions.Clear();
        _subscriptions.Clear();
    }
}
