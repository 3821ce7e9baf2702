/*
 * Accepts a WebSocket connection for live event logs and hands it to the event log subscription
 * manager once a message with an accepted token arrives. It unsubscribes the socket when the
 * connection ends. Each text message is read as EventlogSubscribeOptions, and the whole options
 * object is passed on with its token, start time, last event id and init flag. The token check
 * writes the session and user ids by reference into locals captured by the callback.
 */
using System.Net.WebSockets;
using System.Text.Json;
using LiveData.Engine.Interfaces;
using LiveData.Engine.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ScadaWeb.Abstractions;
using LiveData.Engine.Services;
using LiveData.Engine.Extensions;

namespace LiveData.Engine.Controllers;

[Route("[controller]")]
public class LiveEventlogController : ControllerBase
{
    private readonly IJwtTokenService _jwtTokenService;
    private readonly IEventlogSubscriptionManager _eventlogSubscriptionManager;

    public LiveEventlogController(IJwtTokenService jwtTokenService, IEventlogSubscriptionManager eventlogSubscriptionManager)
    {
        _jwtTokenService = jwtTokenService;
        _eventlogSubscriptionManager = eventlogSubscriptionManager;
    }

    [AllowAnonymous]
    [ApiExplorerSettings(IgnoreApi = true)]
    public async Task HandleWebSocketRequest()
    {
        if (!HttpContext.WebSockets.IsWebSocketRequest)
        {
            HttpContext.Response.StatusCode = 400;
            return;
        }

        var websocket = await HttpContext.WebSockets.AcceptWebSocketAsync();
        string? sessionId = null;
        string? userId = null;

        try
        {
            // The loop runs until the client closes, a socket error occurs or the callback throws.
            // Each accepted message subscribes again with its own options.
            await websocket.MaintainConnectionAsync(async (message) =>
            {
                // 首次数据为订阅信息
                var options = System.Text.Json.JsonSerializer.Deserialize<EventlogSubscribeOptions>(message);
                if (!_jwtTokenService.IsAllowed(options!.Token, ref sessionId, ref userId))
                {
                    // Once upgraded, no status code is set; a rejected client gets no reply and
                    // keeps the socket.
                    if (!HttpContext.Response.HasStarted) HttpContext.Response.StatusCode = 401;
                    return;
                }

                // A user id that is null or not an integer rejects the message, just as a bad
                // token does.
                if (!int.TryParse(userId, out var _))
                {
                    if (!HttpContext.Response.HasStarted) HttpContext.Response.StatusCode = 401;
                    return;
                }
                await _eventlogSubscriptionManager.OnClientSubscribedAsync(websocket, sessionId, options);
            });
        }
        finally
        {
            // Only a connection that reached a session id is unsubscribed.
            if (sessionId != null)
            {
                await _eventlogSubscriptionManager.OnClientUnsubscribedAsync(websocket);
            }
        }
    }
}
