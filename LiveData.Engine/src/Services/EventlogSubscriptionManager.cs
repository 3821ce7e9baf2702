/*
 * Keeps the sockets subscribed to the event log, each with its session ID, and forwards every
 * batch the provider raises to all of them. The provider's event is hooked in the constructor and
 * unhooked in Dispose. A socket joins on subscribe and leaves on unsubscribe, when its session
 * logs out, or when a send to it fails.
 */
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text.Json;
using LiveData.Engine.Extensions;
using LiveData.Engine.Interfaces;
using LiveData.Engine.Models;
using ScadaWeb.Abstractions.LiveData;

namespace LiveData.Engine.Services;

/// <summary>
/// Sends every new batch of events to each subscribed socket. A subscriber asking for init first
/// gets the events after LastEventId, or the recent ones, from Since on when given.
/// </summary>
internal class EventlogSubscriptionManager : IEventlogSubscriptionManager, ISessionLogoutService
{
    private readonly IEventLogProvider _provider;
    /// <summary>
    /// Concurrent so the broadcast loop can enumerate while sockets are added or removed; the value
    /// is the session ID that LogoutAsync matches.
    /// </summary>
    private readonly ConcurrentDictionary<WebSocket, string> _clients = new();

    public EventlogSubscriptionManager(IEventLogProvider provider)
    {
        _provider = provider;
        _provider.OnEventLogUpdated += OnEventLogUpdated;
    }

    public async Task OnClientSubscribedAsync(WebSocket socket, string sessionId, EventlogSubscribeOptions options)
    {
        // Registered before the init query, so batches raised from here on reach this socket too.
        _clients[socket] = sessionId;
        if (options.Init == true)
        {
            // Guid.Empty makes the provider ask for the recent events. Since is applied after the
            // query, so it only narrows what the provider returned.
            var logs = (await _provider.QueryAsync(options.LastEventId ?? Guid.Empty))
                .Where(x => options.Since == null || x.TriggerTime >= options.Since)
                .ToList();
            // The ID sent is the last event's, or Guid.Empty when none match.
            await socket.SendMessageAsync(new EventLogUpdatedEventArgs(logs.LastOrDefault()?.EventId ?? Guid.Empty, logs),
                JsonSerializerOptions.Web);
        }
    }

    public Task OnClientUnsubscribedAsync(WebSocket socket)
    {
        _clients.TryRemove(socket, out _);
        return Task.CompletedTask;
    }

    public async Task LogoutAsync(string sessionId)
    {
        // Each socket is removed before closing, so no later batch is sent to it; sockets no
        // longer open are only dropped.
        foreach (var (socket, _) in _clients.Where(x => x.Value == sessionId))
        {
            _clients.TryRemove(socket, out _);
            if (socket.State == WebSocketState.Open)
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "Session closed by server", CancellationToken.None);
        }
    }

    private async void OnEventLogUpdated(object sender, EventLogUpdatedEventArgs e)
    {
        foreach (var socket in _clients.Keys)
        {
            try
            {
                await socket.SendMessageAsync(e, JsonSerializerOptions.Web);
            }
            catch (Exception)
            {
                // A socket that fails is dropped; the others still get the events.
                _clients.TryRemove(socket, out _);
            }
        }
    }

    public void Dispose() => _provider.OnEventLogUpdated -= OnEventLogUpdated;
}
