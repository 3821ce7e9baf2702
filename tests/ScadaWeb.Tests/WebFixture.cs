/*
 * Shared fixture for the web tests: it starts a server host in-process and the built web app as a
 * child process, then signs in. InitializeAsync starts the server, launches "dotnet ScadaWeb.dll"
 * from the web project's output folder pointed at the server's port, and retries login until the
 * web answers, storing the token. Call and Send send HTTP requests with that token,
 * WriteCurrentData feeds channel values through the server as the communicator does, and
 * OpenSocket with Receive drive the live WebSocket endpoints. DisposeAsync kills the web process
 * before disposing the server.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using Scada.Client;
using Scada.Comm.Services;
using Scada.Data.Models;
using Scada.Log;
using Scada.Protocol;
using Scada.Server.Host;
using Scada.Transport;

namespace ScadaWeb.Tests;

/// <summary>
/// Starts the server host in-process and the web as "dotnet ScadaWeb.dll" from its build folder, both
/// on free loopback ports, and signs in as the seeded admin.
/// </summary>
public class WebFixture : IAsyncLifetime
{
    private readonly ILog log = new LogFile();
    private ServerHost server;
    private Process web;

    /// <summary>
    /// Holds the web's base address; requests made through it share its handler and cookies.
    /// </summary>
    public HttpClient Http { get; private set; }
    /// <summary>
    /// Bearer token from the admin login in InitializeAsync; Send uses it unless another token is
    /// passed.
    /// </summary>
    public string Token { get; private set; }
    public Uri WsBase { get; private set; }

    /// <summary>
    /// Asks the OS for a free loopback port by binding to port 0, then releases it for the caller.
    /// </summary>
    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public async Task InitializeAsync()
    {
        // The server's Port is one below the free port, the same layout the other host tests use.
        server = new ServerHost(new ServerHostConfig
        {
            ProjectName = "WebTest" + Guid.NewGuid().ToString("N"),
            Port = FreePort() - 1,
            Channels = [new() { CnlNum = 101, Name = "Temperature" }, new() { CnlNum = 102, Name = "Pressure" }],
            Users = [new() { UserID = 1, Enabled = true, Name = "admin", RoleID = 1 }],
            Modules = ["Bridavel.Alarm.Logic.AlarmModule, Bridavel.Alarm"],
            MemoryCacheSink = new() { Enable = true, CacheDurationSeconds = 600 },
            DatabaseSink = new() { Enable = true, DbType = Scada.Server.DataStorage.DatabaseType.SQLite }
        }, AppContext.BaseDirectory, log);
        await server.StartAsync();

        // bin/<configuration>/net10.0 of this project and of the web
        var outDir = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/'));
        // From this project's bin/<configuration>/net10.0, five levels up is the folder that holds
        // the ScadaWeb project; the configuration folder name is reused so the web is run from the
        // same build configuration.
        string webDir = Path.Combine(outDir.FullName, "..", "..", "..", "..", "..", "ScadaWeb", "bin", outDir.Parent.Name, "net10.0");
        int webPort = FreePort();
        // The web listens on its own free port, is told the server's port, and refreshes live data
        // every 200 ms so the WebSocket tests see changes quickly.
        web = Process.Start(new ProcessStartInfo("dotnet",
            $"ScadaWeb.dll --urls http://127.0.0.1:{webPort} --ConnectionOptions:Port={server.Config.Port} --LiveData:RefreshIntervalMs=200")
        { WorkingDirectory = webDir, RedirectStandardOutput = true });
        // The output is redirected and read into an empty handler so the child's output pipe keeps
        // being drained.
        web.OutputDataReceived += (_, _) => { };
        web.BeginOutputReadLine();

        Http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{webPort}") };
        WsBase = new Uri($"ws://127.0.0.1:{webPort}");
        // The web takes a while to start: a refused connection throws HttpRequestException, which
        // is retried every 200 ms up to 100 times (about 20 seconds); after that the filter no
        // longer matches and the exception ends InitializeAsync.
        for (int i = 0; ; i++)
        {
            try
            {
                Token = (await Call(HttpMethod.Post, "/Api/Auth/Login", new { username = "admin", password = "admin" })).GetString();
                break;
            }
            catch (HttpRequestException) when (i < 100)
            {
                await Task.Delay(200);
            }
        }
    }

    public async Task DisposeAsync()
    {
        // Killing the web first stops it from calling the server while the server shuts down.
        web.Kill();
        await web.WaitForExitAsync();
        await server.DisposeAsync();
    }

    /// <summary>
    /// Calls the API with the admin's token and returns an ApiResult's data, failing on any code but 0,
    /// or the plain answer of a successful call.
    /// </summary>
    public async Task<JsonElement> Call(HttpMethod method, string uri, object body = null)
    {
        using var response = await Send(method, uri, body);
        response.EnsureSuccessStatusCode();
        var result = await response.Content.ReadFromJsonAsync<JsonElement>();
        // Answers that are not JSON objects with a "code" are returned as they are; for example a
        // bare string or array comes back unchanged.
        if (result.ValueKind != JsonValueKind.Object || !result.TryGetProperty("code", out var code))
            return result;
        // A nonzero code fails the test with the whole answer as the message.
        Assert.True(code.GetInt32() == 0, result.ToString());
        return result.TryGetProperty("data", out var data) ? data : result;
    }

    /// <summary>
    /// Unlike Call, returns the raw response so tests can check status codes; a null body sends no
    /// content, and token overrides the fixture's token.
    /// </summary>
    public Task<HttpResponseMessage> Send(HttpMethod method, string uri, object body = null, string token = null)
    {
        var request = new HttpRequestMessage(method, uri) { Content = body == null ? null : JsonContent.Create(body) };
        request.Headers.Authorization = new("Bearer", token ?? Token);
        return Http.SendAsync(request);
    }

    /// <summary>
    /// Passes current data through the server as the communicator does.
    /// </summary>
    public void WriteCurrentData(int cnlNum, object value) =>
        new CollectorInteraction(new ConnectionOptions { Port = server.Config.Port }, log).WriteCurrentData(
            [new Slice(DateTime.UtcNow, [cnlNum], [new CnlData(value as double? ?? 0, 1, Payload.Create(value))])], WriteDataFlags.Default);

    /// <summary>
    /// Connects to path on the web and sends message as one JSON text frame, which the live
    /// endpoints take as their first request.
    /// </summary>
    public async Task<ClientWebSocket> OpenSocket(string path, object message)
    {
        var socket = new ClientWebSocket();
        await socket.ConnectAsync(new Uri(WsBase, path), CancellationToken.None);
        await socket.SendAsync(JsonSerializer.SerializeToUtf8Bytes(message), WebSocketMessageType.Text, true, CancellationToken.None);
        return socket;
    }

    /// <summary>
    /// Receives text messages until one meets the condition; null when the socket closes first.
    /// </summary>
    public static async Task<JsonElement?> Receive(WebSocket socket, Func<JsonElement, bool> condition)
    {
        // After 15 seconds the token cancels the pending receive, which throws instead of
        // returning.
        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(15));
        var buffer = new byte[65536];
        while (true)
        {
            var result = await socket.ReceiveAsync(buffer, cts.Token);
            if (result.MessageType == WebSocketMessageType.Close)
                return null;
            // Each receive is parsed as one whole JSON message from the bytes it filled in the 64
            // KiB buffer.
            var message = JsonDocument.Parse(Encoding.UTF8.GetString(buffer, 0, result.Count)).RootElement;
            if (condition(message))
                return message;
        }
    }
}
