/*
 * Extension methods that send JSON or text over a WebSocket and run the receive loop the
 * controllers use. SendMessageAsync writes one complete UTF-8 text frame per call.
 * MaintainConnectionAsync reads until the socket leaves Open, a close frame or socket error
 * arrives, or the token is cancelled. It gathers frames into whole text messages and awaits the
 * callback for each before reading on. It can start SendHeartbeatAsync in the background, stops it
 * when the loop ends, and closes a socket still open.
 */
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;

namespace LiveData.Engine.Extensions;

/// <summary>
/// WebSocket 扩展方法
/// </summary>
public static class WebSocketExt
{
    /// <summary>
    /// Passing false leaves out the byte order mark, so the payload starts with the text itself.
    /// </summary>
    private static readonly Encoding Utf8NoBom = new UTF8Encoding(false);

    public static async Task SendMessageAsync<T>(
        this WebSocket socket,
        T message,
        JsonSerializerOptions? jsonOptions = null,
        CancellationToken cancellationToken = default)
    {
        if (socket == null)
            throw new ArgumentNullException(nameof(socket));
        if (socket.State != WebSocketState.Open)
            throw new InvalidOperationException("WebSocket is not open.");

        // A message already in text, as the connection manager broadcasts, is sent as it is.
        var json = message as string ?? JsonSerializer.Serialize(message, jsonOptions);
        var bytes = Utf8NoBom.GetBytes(json);

        var messageSegment = new ArraySegment<byte>(bytes);
        // The whole payload goes out as one frame with the end-of-message flag set.
        await socket.SendAsync(messageSegment, WebSocketMessageType.Text, true, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// 持续监听 WebSocket 消息，支持定时发送心跳
    /// </summary>
    /// <param name="webSocket">旧版WebSocket对象</param>
    /// <param name="onMessageReceived">接收到消息回调</param>
    /// <param name="sendHeartbeat">是否发送心跳</param>
    /// <param name="heartbeatInterval">心跳间隔（默认30秒）</param>
    /// <param name="cancellationToken">取消令牌</param>
    public static async Task MaintainConnectionAsync(
        this WebSocket webSocket,
        Func<string, Task> onMessageReceived,
        bool sendHeartbeat = false,
        TimeSpan? heartbeatInterval = null,
        CancellationToken cancellationToken = default)
    {
        if (webSocket == null) throw new ArgumentNullException(nameof(webSocket));
        if (onMessageReceived == null) throw new ArgumentNullException(nameof(onMessageReceived));

        // The interval matters only when sendHeartbeat is true; neither controller passes it, so
        // they run without heartbeats.
        heartbeatInterval ??= TimeSpan.FromSeconds(30);

        // 启动心跳任务
        CancellationTokenSource? heartbeatCts = null;

        if (sendHeartbeat)
        {
            heartbeatCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            // The heartbeat task is not awaited; the finally block stops it through this linked
            // source, which also ends it when the caller's token is cancelled.
            _ = SendHeartbeatAsync(webSocket, heartbeatInterval.Value, heartbeatCts.Token);
        }

        try
        {
            // A 4096-byte buffer; a longer message or one split over frames arrives as several
            // parts, gathered until the end of the message.
            var buffer = new byte[4096];
            using var received = new MemoryStream();

            while (webSocket.State == WebSocketState.Open && !cancellationToken.IsCancellationRequested)
            {
                try
                {
                    var result =
                        await webSocket.ReceiveAsync(new ArraySegment<byte>(buffer), cancellationToken);

                    // Binary frames match neither branch and are dropped without being buffered.
                    if (result.MessageType == WebSocketMessageType.Text)
                    {
                        // The whole message is decoded at once, so a multi-byte UTF-8 character
                        // split at a frame edge stays whole.
                        received.Write(buffer, 0, result.Count);
                        if (result.EndOfMessage)
                        {
                            // GetBuffer returns the stream's backing array, which can be longer
                            // than the data, so only Length bytes are decoded. SetLength(0) then
                            // empties the stream for the next message and keeps its capacity.
                            string message = Encoding.UTF8.GetString(received.GetBuffer(), 0, (int)received.Length);
                            received.SetLength(0);
                            // Awaiting here handles messages one at a time in arrival order. An
                            // exception from the callback is not caught and leaves the method
                            // after the finally block.
                            await onMessageReceived(message);
                        }
                    }
                    else if (result.MessageType == WebSocketMessageType.Close)
                    {
                        Console.WriteLine("WebSocket connection closed by client.");
                        break;
                    }
                }
                catch (WebSocketException ex)
                {
                    Console.WriteLine($"WebSocket error: {ex.Message}");
                    break;
                }
            }
        }
        finally
        {
            // 取消心跳任务
            if (heartbeatCts != null)
            {
                heartbeatCts.Cancel();
                heartbeatCts.Dispose();
            }

            // 关闭连接
            if (webSocket.State == WebSocketState.Open)
            {
                // CancellationToken.None lets the close handshake run even after the caller's
                // token is cancelled.
                await webSocket.CloseAsync(
                    WebSocketCloseStatus.NormalClosure,
                    "Closed by server",
                    CancellationToken.None);
                Console.WriteLine("WebSocket connection closed by server.");
            }
        }
    }

    /// <summary>
    /// 定时发送心跳消息
    /// </summary>
    private static async Task SendHeartbeatAsync(WebSocket webSocket, TimeSpan interval,
        CancellationToken cancellationToken)
    {
        var heartbeatMessage = "heartbeat"u8.ToArray();
        while (!cancellationToken.IsCancellationRequested && webSocket.State == WebSocketState.Open)
        {
            try
            {
                // The delay comes first, so with the 30-second default the first heartbeat goes
                // out 30 seconds after start. Cancelling ends the delay with TaskCanceledException
                // and stops the loop.
                await Task.Delay(interval, cancellationToken);

                if (webSocket.State == WebSocketState.Open)
                {
                    await webSocket.SendAsync(
                        new ArraySegment<byte>(heartbeatMessage),
                        WebSocketMessageType.Text,
                        true,
                        cancellationToken);

                    Console.WriteLine("Heartbeat sent.");
                }
            }
            catch (TaskCanceledException)
            {
                break;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Heartbeat error: {ex.Message}");
                break;
            }
        }
    }
}
