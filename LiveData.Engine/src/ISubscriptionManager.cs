/*
 * Contract for registering a WebSocket under a view and session id and removing it again by
 * socket.
 */
using System.Net.WebSockets;
using LiveData.Engine.Interfaces;

namespace LiveData.Engine;

public interface ISubscriptionManager : IDisposable
{
    Task OnClientSubscribedAsync(string viewId, WebSocket socket, string sessionId);
    Task OnClientUnsubscribedAsync(WebSocket socket);
}
