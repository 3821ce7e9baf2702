/*
 * Drives each web back end feature over HTTP and WebSocket through WebFixture, and tests the
 * one-time session store without any server. All tests in WebTests share one fixture, so one
 * server and one web process, and data written by one test stays visible to the others. Tests
 * therefore use fresh names, take the last values of a series, or check totals with "at least".
 * WebServiceTests races pairs of checks on the same session id to show each id is accepted only
 * once.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Scada.Data.Dto.DataQuery;

namespace ScadaWeb.Tests;

/// <summary>
/// Each job of the web back end, called over HTTP and WebSocket with the server host running.
/// </summary>
public class WebTests(WebFixture f) : IClassFixture<WebFixture>
{
    /// <summary>
    /// Fixed id of a view expected in the web's view configuration; its scheme's first component is
    /// bound to channel 101.
    /// </summary>
    private const string DemoView = "8b1f3c2e-5d4a-4f6b-9c7e-1a2b3c4d5e6f";
    private static readonly HttpMethod Get = HttpMethod.Get, Post = HttpMethod.Post;

    [Fact]
    public async Task Auth_LoginRefreshLogout_EndsTheSessionEverywhere()
    {
        var wrong = await f.Http.PostAsJsonAsync("/Api/Auth/Login", new { username = "admin", password = "x" });
        // A wrong password still returns an ApiResult, with code -1.
        Assert.Equal(-1, (await wrong.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("code").GetInt32());
        // A new client without the login cookie cannot refresh.
        Assert.Equal(HttpStatusCode.Unauthorized, (await new HttpClient().PostAsync(new Uri(f.Http.BaseAddress, "/Api/Auth/Refresh"), null)).StatusCode);

        // A separate client has its own cookie store, so its login cookie lets Refresh work with
        // no other credentials.
        using var http = new HttpClient { BaseAddress = f.Http.BaseAddress };
        await http.PostAsJsonAsync("/Api/Auth/Login", new { username = "admin", password = "admin" });
        var refreshed = await (await http.PostAsync("/Api/Auth/Refresh", null)).Content.ReadFromJsonAsync<JsonElement>();
        string token = refreshed.GetProperty("data").GetString();

        using var socket = await f.OpenSocket("/LiveEventlog", new { token, init = true });
        Assert.NotNull(await WebFixture.Receive(socket, _ => true));
        // The receive is started before logout so that it is already waiting when the server
        // closes the socket.
        var closed = WebFixture.Receive(socket, _ => false);
        Assert.Equal(HttpStatusCode.OK, (await f.Send(Post, "/Api/Auth/Logout", token: token)).StatusCode);
        // Logout closes the open event log socket of that session, so Receive returns null.
        Assert.Null(await closed);
        Assert.Equal(HttpStatusCode.Unauthorized, (await http.PostAsync("/Api/Auth/Refresh", null)).StatusCode);
        // After logout the refresh cookie and the old bearer token are both refused.
        Assert.Equal(HttpStatusCode.Unauthorized, (await f.Send(Post, "/Api/Auth/Logout", token: token)).StatusCode);
    }

    [Fact]
    public async Task UserApi_GivesViewsAndProfiles()
    {
        Assert.Equal("Demo", (await f.Call(Get, "/Api/UserApi/ViewNodes"))[0].GetProperty("title").GetString());
        Assert.Equal("admin", (await f.Call(Get, "/Api/UserApi/Profile")).GetProperty("username").GetString());
        Assert.Equal(1, (await f.Call(Get, "/Api/UserApi/ProfileById?id=1")).GetProperty("userID").GetInt32());
    }

    [Fact]
    public async Task JsonData_IsStoredAndValidated()
    {
        string name = "doc" + Guid.NewGuid().ToString("N");
        // A request without data is rejected with 400 before anything is stored.
        Assert.Equal(HttpStatusCode.BadRequest, (await f.Send(Post, "/api/JsonData/add", new { name, tag = "" })).StatusCode);

        await f.Call(Post, "/api/JsonData/add", new { name, tag = "t", data = "1" });
        await f.Call(Post, "/api/JsonData/add", new { name, tag = "u", data = "3" });
        await f.Call(Post, "/api/JsonData/update", new { name, tag = "t", data = "2" });
        Assert.Equal("2", (await f.Call(Get, $"/api/JsonData/item?name={name}&tag=t")).GetProperty("data").GetString());
        // Both tags t and u are listed under the name.
        Assert.Equal(2, (await f.Call(Get, $"/api/JsonData/list?name={name}")).GetArrayLength());
        await f.Call(Post, "/api/JsonData/delete", new { name, tag = "t" });
        // After deletion, exists reports false for tag t.
        Assert.False((await f.Call(Get, $"/api/JsonData/exists?name={name}&tag=t")).GetBoolean());
    }

    [Fact]
    public async Task JsonSchema_IsStoredAndPaged()
    {
        string name = "schema" + Guid.NewGuid().ToString("N");
        // Creating a schema returns its id, which the later calls use.
        string id = (await f.Call(Post, "/api/JsonSchema", new { name, schemaJson = "{}", tags = new[] { "StructType" } }))
            .GetProperty("id").GetString();
        await f.Call(Post, "/api/JsonSchema/update", new { id, name = name + "b", schemaJson = "{}" });

        Assert.Equal(name + "b", (await f.Call(Get, $"/api/JsonSchema/getbyid?id={id}")).GetProperty("name").GetString());
        Assert.Contains((await f.Call(Get, "/api/JsonSchema/list")).EnumerateArray(), x => x.GetProperty("key").GetString() == id);
        // Other schemas may exist in the shared database, so the total is only checked to be at
        // least 1.
        Assert.True((await f.Call(Post, "/api/JsonSchema/paged", new { pageIndex = 1, pageSize = 1 })).GetProperty("total").GetInt64() >= 1);
        // exists takes the schema name as the raw JSON body.
        Assert.True((await f.Call(Post, "/api/JsonSchema/exists", name + "b")).GetBoolean());
        Assert.Equal(HttpStatusCode.OK, (await f.Send(Post, "/api/JsonSchema/delete", id)).StatusCode);
        // A second delete of the same id finds nothing and answers 404.
        Assert.Equal(HttpStatusCode.NotFound, (await f.Send(Post, "/api/JsonSchema/delete", id)).StatusCode);
    }

    [Fact]
    public async Task Scheme_GivesTheViewDocument()
    {
        // The scheme document comes back as a JSON string, which is parsed again here.
        string json = (await f.Call(Get, $"/Api/Scheme/SchemeDocument?viewId={DemoView}")).GetString();
        Assert.Equal(101, JsonDocument.Parse(json).RootElement.GetProperty("components")[0].GetProperty("cnlNum").GetInt32());
    }

    [Fact]
    public async Task Queries_ReturnTheServersFigures()
    {
        f.WriteCurrentData(101, 41);
        f.WriteCurrentData(101, 42);

        var trend = await f.Call(Post, "/Api/Query/Trend", new QueryTrendRequest { Cnls = ["101"], Mode = QueryMode.RealtimeBuffer });
        // Other tests write channel 101 too, so only the last two values of the buffer are
        // compared.
        Assert.Equal([41.0, 42.0], trend.GetProperty("resultSet").GetProperty("101").EnumerateArray().Select(x => x.GetDouble()).TakeLast(2));
        var stats = await f.Call(Post, "/Api/Query/Stats", new QueryStatisticsRequest { Cnls = ["101"], Mode = QueryMode.Slide, Duration = 10 });
        Assert.True(stats.GetProperty("resultSet").GetProperty("101").GetArrayLength() > 0);
        // "101.MAX" asks for a calculated value of channel 101, and the result set is keyed by
        // that same text.
        var calc = await f.Call(Post, "/Api/Query/Calc", new QueryCalculateRequest { Cnls = ["101.MAX"], Mode = QueryMode.Slide, Duration = 1 });
        Assert.True(calc.GetProperty("resultSet").TryGetProperty("101.MAX", out _));
        // Series only has to succeed; Call fails the test on any nonzero code.
        await f.Call(Post, "/Api/Query/Series", new QuerySeriesRequest { Cnls = ["101"], Mode = QueryMode.Slide, Duration = 1 });
    }

    [Fact]
    public async Task Eventlog_IsPagedAndPushedLive()
    {
        using var socket = await f.OpenSocket("/LiveEventlog", new { token = f.Token, init = true });
        // The first message answers the init request; the alarm can only be looked for after it.
        Assert.NotNull(await WebFixture.Receive(socket, _ => true));
        // Writing 20 and then 95 leads to the same alarm event as in the server host tests.
        f.WriteCurrentData(101, 20);
        f.WriteCurrentData(101, 95);

        const string alarm = "High temperature: Temperature:95";
        Assert.NotNull(await WebFixture.Receive(socket, m => m.GetProperty("logs").EnumerateArray()
            .Any(x => x.GetProperty("description").GetString() == alarm)));
        // The same alarm is found again through the paged event API, filtered by its description.
        var page = await f.Call(Get, "/Api/Eventlog?page=1&pageSize=5&descriptionContains=Temperature:95");
        Assert.Equal(alarm, page.GetProperty("items")[0].GetProperty("description").GetString());
    }

    [Fact]
    public async Task LiveData_SendsTheViewsValuesAsTheyChange()
    {
        // The value is written before the socket opens, so the first data sent for the view
        // already holds 1.5.
        f.WriteCurrentData(102, 1.5);
        using var socket = await f.OpenSocket("/LiveData", new { viewId = "1", token = f.Token });
        Assert.NotNull(await WebFixture.Receive(socket, m => Value(m, "102") == 1.5));
        f.WriteCurrentData(102, 2.5);
        Assert.NotNull(await WebFixture.Receive(socket, m => Value(m, "102") == 2.5));
        // an array of floats, as the ACP driver gives a REAL array
        f.WriteCurrentData(103, new[] { 21.5f, 22f, 23.25f });
        Assert.NotNull(await WebFixture.Receive(socket, m => m.GetProperty("data").TryGetProperty("103", out var item)
            && item.GetProperty("value").GetRawText() == "[21.5,22,23.25]"));
    }

    [Fact]
    public async Task LiveSockets_StayOpenAfterARejectedMessage()
    {
        // Each case opens a socket with a rejected first message (a bad token, or view "2") and
        // then sends a good one on the same socket; any later reply shows the socket stayed open.
        foreach (var (path, rejected, good) in new (string, object, object)[]
        {
            ("/LiveData", new { viewId = "1", token = "x" }, new { viewId = "1", token = f.Token }),
            ("/LiveData", new { viewId = "2", token = f.Token }, new { viewId = "1", token = f.Token }),
            ("/LiveEventlog", new { token = "x", init = true }, new { token = f.Token, init = true })
        })
        {
            using var socket = await f.OpenSocket(path, rejected);
            await socket.SendAsync(JsonSerializer.SerializeToUtf8Bytes(good), System.Net.WebSockets.WebSocketMessageType.Text, true, CancellationToken.None);
            Assert.NotNull(await WebFixture.Receive(socket, _ => true));
        }
    }

    /// <summary>
    /// Gives null when the message has no entry for the channel, so Receive keeps reading.
    /// </summary>
    private static double? Value(JsonElement message, string cnlNum) =>
        message.GetProperty("data").TryGetProperty(cnlNum, out var item) ? item.GetProperty("value").GetDouble() : null;

    [Fact]
    public async Task PlateStatus_RendersAnSvg()
    {
        // A 2 by 3 plate has 6 wells, with states given for the first two.
        var result = await f.Call(Post, "/api/PlateStatus/render", new { rows = 2, columns = 3, states = new[] { 1, 2 } });
        Assert.Equal(6, result.GetProperty("num").GetInt32());
        string svg = await f.Http.GetStringAsync($"/api/PlateStatus/svg/{result.GetProperty("id").GetString()}");
        // The SVG holds one circle for each of the 6 wells.
        Assert.Equal(6, svg.Split("<circle").Length - 1);
    }

    [Fact]
    public async Task Swagger_DocumentIsServed()
    {
        var doc = await f.Http.GetFromJsonAsync<JsonElement>("/swagger/v1/swagger.json");
        // The served Swagger document lists the trend query path.
        Assert.True(doc.GetProperty("paths").TryGetProperty("/Api/Query/Trend", out _));
    }
}

/// <summary>
/// The web's services that need no server.
/// </summary>
public class WebServiceTests
{
    [Fact]
    public void RefreshId_IsAcceptedOnce_ByConcurrentChecks()
    {
        // Tests the session store alone, without a server.
        var store = new Scada.Web.Services.OneTimeSessionStore();
        int accepted = 0;
        // Each of the 20000 rounds adds one session id and checks it twice in parallel; the
        // barrier releases both checks together to make them race on the same id.
        for (int i = 0; i < 20000; i++)
        {
            string sid = "sid" + i;
            store.AddSession(sid);
            using var barrier = new Barrier(2);
            Parallel.Invoke(Check, Check);
            void Check()
            {
                barrier.SignalAndWait();
                if (store.CheckAndRemoveSid(sid))
                    Interlocked.Increment(ref accepted);
            }
        }
        // Exactly one acceptance per round: a double acceptance would push the total above 20000
        // and none would leave it below.
        Assert.Equal(20000, accepted);
    }
}
