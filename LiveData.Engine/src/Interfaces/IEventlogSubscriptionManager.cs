/*
 * Contract for adding a WebSocket with its session id and event log options, and removing it by
 * socket.
 */
using System.Net.WebSockets;
using LiveData.Engine.Models;

namespace LiveData.Engine.Interfaces;

public interface IEventlogSubscriptionManager : IDisposable
{
    Task OnClientSubscribedAsync(WebSocket socket, string sessionId, EventlogSubscribeOptions options);
    Task OnClientUnsubscribedAsync(WebSocket socket);
}
