/*
 * Accepts a WebSocket connection, reads JSON messages from it and registers the socket with the
 * subscription manager for the requested view, then unregisters it when the connection ends. Each
 * text message is read as a ClientMessage and must carry a token the JWT service accepts, with a
 * user id that parses as an integer. Otherwise the message is ignored. The token check writes the
 * session and user ids into locals captured by the callback, and the finally block reads them
 * after the receive loop returns.
 */
using System.Net.WebSockets;
using LiveData.Engine.Extensions;
using LiveData.Engine.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ScadaWeb.Abstractions;
using LiveData.Engine.Services;

namespace LiveData.Engine.Controllers;

[Route("[controller]")]
public class LiveDataController : ControllerBase
{
    private readonly IJwtTokenService _jwtTokenService;
    private readonly ISubscriptionManager _subscriptionManager;

    public LiveDataController(IJwtTokenService jwtTokenService, ISubscriptionManager subscriptionManager)
    {
        _jwtTokenService = jwtTokenService;
        _subscriptionManager = subscriptionManager;
    }

    [AllowAnonymous]
    [ApiExplorerSettings(IgnoreApi = true)]
    public async Task HandleWebSocketRequest()
    {
        // A plain HTTP request gets 400 and no socket is opened.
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
            // Every message is checked, not only the first, and each accepted one subscribes
            // again. A body that fails to deserialize throws out of the loop, which ends the
            // connection and runs the finally block.
            await websocket.MaintainConnectionAsync(async (message) =>
            {
                var clientMessage = System.Text.Json.JsonSerializer.Deserialize<ClientMessage>(message);
                if (!_jwtTokenService.IsAllowed(clientMessage!.Token, out sessionId, out userId))
                {
                    // The response has already been upgraded, so no status code is set; the socket
                    // stays open and the message is ignored.
                    if (!HttpContext.Response.HasStarted) HttpContext.Response.StatusCode = 401;
                    return;
                }

                if (!int.TryParse(userId, out var _))
                {
                    if (!HttpContext.Response.HasStarted) HttpContext.Response.StatusCode = 401;
                    return;
                }
                await _subscriptionManager.OnClientSubscribedAsync(clientMessage.ViewId!, websocket, sessionId);
            });
        }
        finally
        {
            // The socket is unregistered only when a token check left a session id.
            if (sessionId != null)
            {
                    await _subscriptionManager.OnClientUnsubscribedAsync(websocket);
            }
        }
    }
}
