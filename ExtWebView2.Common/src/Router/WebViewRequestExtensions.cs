/*
 * Extension helpers on a WebView2 resource request that read one query-string value or deserialize
 * the request body as JSON.
 */
using Microsoft.Web.WebView2.Core;
using System.Web;

namespace ExtWebView2.Common.Router;

public static class WebViewRequestExtensions
{
    /// <summary>
    /// Returns null when the key is absent. A repeated key such as a=1&amp;a=2 gives the values
    /// joined as "1,2".
    /// </summary>
    public static string? GetQuery(this CoreWebView2WebResourceRequestedEventArgs e, string key)
    {
        var uri = new Uri(e.Request.Uri);
        var query = HttpUtility.ParseQueryString(uri.Query);
        return query.Get(key);
    }

    public static async Task<T?> ReadJsonBodyAsync<T>(this CoreWebView2WebResourceRequestedEventArgs e)
    {
        var stream = e.Request.Content;
        if (stream == null || !stream.CanRead)
            throw new InvalidOperationException("请求体为空或无法读取");

        // Disposing the reader also disposes the request content stream, so the body can be read
        // this way only once.
        using var reader = new StreamReader(stream, System.Text.Encoding.UTF8);
        var json = await reader.ReadToEndAsync();
        // Property names match regardless of case.
        return System.Text.Json.JsonSerializer.Deserialize<T>(json, new System.Text.Json.JsonSerializerOptions()
        {
            PropertyNameCaseInsensitive = true
        });
    }
}
