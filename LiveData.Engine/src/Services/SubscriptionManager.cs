using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text.Json;
using System.Text.Json.Serialization;
using LiveData.Engine.Extensions;
using LiveData.Engine.Interfaces;
using LiveData.Engine.Models;
using ScadaWeb.Abstractions.LiveData;

namespace LiveData.Engine.Services;

/// <summary>
/// Joins sockets to the views they watch. A view's data is polled while a socket watches it. Each
/// update goes to the view's sockets as the changed values, or as all values once every
/// FullPushIntervalMs; a socket joining a polled view first gets the view's last values.
/// </summary>
internal class SubscriptionManager : ISubscriptionManager, ISessionLogoutService
{
    // Channels without a value may hold NaN.
    private static readonly JsonSerializerOptions JsonOptions =
        new(JsonSerializerOptions.Web) { NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals };

    private readonly IConnectionManager _connectionManager;
    private readonly IDataProvider _dataProvider;
    private readonly LiveDataSettings _settings;
    private readonly ConcurrentDictionary<WebSocket, string> _socketViews = new();
    private readonly ConcurrentDictionary<string, DataUpdatedEventArgs> _lastData = new();
    private readonly ConcurrentDictionary<string, DateTime> _lastFullPush = new();

    public SubscriptionManager(IConnectionManager connectionManager, IDataProvider dataProvider, LiveDataSettings settings)
    {
        _connectionManager = connectionManager;
        _dataProvider = dataProvider;
        _settings = settings;
        _dataProvider.OnDataUpdated += OnDataUpdated;
    }

    public async Task OnClientSubscribedAsync(string viewId, WebSocket socket, string sessionId)
    {
        _socketViews[socket] = viewId;
        await _connectionManager.AddSocketAsync(socket, sessionId, viewId);
        _dataProvider.Start(viewId);

        if (_lastData.TryGetValue(viewId, out var last))
            await socket.SendMessageAsync(CreateMessage(last, true), JsonOptions);
    }

    public async Task OnClientUnsubscribedAsync(WebSocket socket)
    {
        await _connectionManager.RemoveSocketAsync(socket);
        if (_socketViews.TryRemove(socket, out string viewId) && !_socketViews.Values.Contains(viewId))
        {
            _dataProvider.Stop(viewId);
            _lastData.TryRemove(viewId, out _);
            _lastFullPush.TryRemove(viewId, out _);
        }
    }

    public Task LogoutAsync(string sessionId) => _connectionManager.RemoveSocketAsync(sessionId);

    private async void OnDataUpdated(object sender, DataUpdatedEventArgs e)
    {
        _lastData[e.ViewId] = e;
        DateTime now = DateTime.UtcNow;
        bool full = !_lastFullPush.TryGetValue(e.ViewId, out DateTime lastFull) ||
            (now - lastFull).TotalMilliseconds >= _settings.FullPushIntervalMs;

        if (full)
            _lastFullPush[e.ViewId] = now;
        else if (e.Diff.Data.Count == 0)
            return;

        await _connectionManager.BroadcastToViewIdAsync(e.ViewId,
            JsonSerializer.Serialize(CreateMessage(e, full), JsonOptions));
    }

    /// <summary>
    /// The message a socket gets: all values or the changed ones, with the ID of this data and of
    /// the data the change applies to.
    /// </summary>
    private static object CreateMessage(DataUpdatedEventArgs e, bool full) => new
    {
        e.ViewId,
        e.CurrentId,
        e.LastDataId,
        Full = full,
        (full ? e.Data : e.Diff).Data
    };

    public void Dispose()
    {
        _dataProvider.OnDataUpdated -= OnDataUpdated;
        _connectionManager.ClearSocketAsync();
    }
}
