/*
 * Accepts WebSocket connections and turns each client message into a view subscription once its
 * token and view access check out. The message handler deserializes a ClientMessage, lets the
 * token service fill the session and user ids, then parses the user and view ids as integers
 * before asking the access-rights service. The session id is kept across messages on the same
 * socket, and whether it is set decides if the subscription manager is told to drop the socket
 * afterwards.
 */
using LiveData.Engine.Extensions;
using LiveData.Engine.Interfaces;
using LiveData.Engine.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Scada.Web.Plugins.PlgScheme.Code;
using System.IO.Compression;
using System.Net.WebSockets;
using System.Text.Json;

namespace LiveData.Engine;
#nullable disable
[Route("[controller]")]
public class LiveDataController : ControllerBase
{

    private readonly ScadaWeb.Abstractions.IJwtTokenService _tokenService;
    private readonly ISubscriptionManager _subscriptionManager;
    private readonly IAccessRightsControl _accessRightsControl;
    public LiveDataController(IServiceProvider serviceProvider, ScadaWeb.Abstractions.IJwtTokenService jwtTokenService, ISubscriptionManager subscriptionManager, IAccessRightsControl accessRightsControl)
    {
        _tokenService = jwtTokenService;
        _subscriptionManager = subscriptionManager;
        _accessRightsControl = accessRightsControl;
    }



    /// <summary>
    /// Anonymous access is allowed because the token is checked on each message through its
    /// payload, not on the HTTP request.
    /// </summary>
    [AllowAnonymous]
    [ApiExplorerSettings(IgnoreApi = true)]
    public async Task HandleWebSocketRequest()
    {
        if (HttpContext.WebSockets.IsWebSocketRequest)
        {
            var webSocket = await HttpContext.WebSockets.AcceptWebSocketAsync();
            // Shared by every handler call on this socket; the token service writes these through
            // ref, so a later message can change them.
            string sessionId = null;
            string userId = null;
            try
            {
                await webSocket.MaintainConnectionAsync(async message =>
               {
                   var clientMessage = JsonSerializer.Deserialize<ClientMessage>(message);
                   if (!_tokenService.IsAllowed(clientMessage.Token, ref sessionId, ref userId))
                   {
                       if (!HttpContext.Response.HasStarted) HttpContext.Response.StatusCode = 401;
                       return;
                   }
                  
                   // Ids that are not integers are rejected the same way as a denied view; for
                   // example, ViewId "abc" fails TryParse and returns before any subscription.
                   if (!int.TryParse(userId, out var userIdInt) || !int.TryParse(clientMessage.ViewId, out var viewIdInt) || !_accessRightsControl.CanAccessView(userIdInt, viewIdInt))
                   {
                       if (!HttpContext.Response.HasStarted) HttpContext.Response.StatusCode = 401;
                       return;
                   }
                   await _subscriptionManager.OnClientSubscribedAsync(clientMessage.ViewId, webSocket, sessionId);
               });
            }
            finally
            {
                // Unsubscribing is skipped while the token service has not set a session id.
                if (sessionId != null)
                {
                    await _subscriptionManager.OnClientUnsubscribedAsync(webSocket);
                }
            }

        }
        else
        {
            // Plain HTTP requests to this route get 400.
            HttpContext.Response.StatusCode = 400;
        }
    }

}
