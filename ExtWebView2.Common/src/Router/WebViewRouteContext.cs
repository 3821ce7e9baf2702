/*
 * Wraps one WebView2 resource request and extracts values from it: single query values, path
 * placeholders matched against a route template together with query values, and the JSON body.
 * WebViewRouter builds one for each matched GET route to supply the handler's parameters.
 */
using System.Text.Json;
using System.Web;
using Microsoft.Web.WebView2.Core;

namespace ExtWebView2.Common.Router;

public class WebViewRouteContext
{
    public CoreWebView2WebResourceRequestedEventArgs Args { get; }

    public WebViewRouteContext(CoreWebView2WebResourceRequestedEventArgs args)
    {
        Args = args;
    }

    /// <summary>
    /// 获取指定 Query 参数
    /// </summary>
    public string? GetQuery(string key)
    {
        var uri = new Uri(Args.Request.Uri);
        var query = HttpUtility.ParseQueryString(uri.Query);
        return query.Get(key);
    }

    /// <summary>
    /// 获取所有路由参数（路径参数 + Query）
    /// </summary>
    public Dictionary<string, string?> GetRouteParameters(string? routePattern = null)
    {
        var uri = new Uri(Args.Request.Uri);
        var result = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);

        // Placeholders are read only when the template and the path have the same number of
        // segments. Literal segments are not compared here; for example, /api/item/{id} against
        // /api/item/42 gives id = 42.
        if (!string.IsNullOrWhiteSpace(routePattern))
        {
            var templateParts = routePattern.Trim('/').Split('/');
            var actualParts = uri.AbsolutePath.Trim('/').Split('/');

            if (templateParts.Length == actualParts.Length)
            {
                for (int i = 0; i < templateParts.Length; i++)
                {
                    if (templateParts[i].StartsWith("{") && templateParts[i].EndsWith("}"))
                    {
                        var key = templateParts[i].Trim('{', '}');
                        result[key] = actualParts[i];
                    }
                }
            }
        }

        // 添加 Query 参数
        var queryParams = HttpUtility.ParseQueryString(uri.Query);
        // Query values are added after path values and replace any path value with the same name,
        // ignoring case.
        foreach (var key in queryParams.AllKeys)
        {
            // A query item without '=', such as ?flag, is parsed under a null key and is skipped.
            if (key != null)
                result[key] = queryParams[key];
        }

        return result;
    }

    /// <summary>
    /// 获取请求体JSON内容
    /// </summary>
    public async Task<T?> ReadJsonBodyAsync<T>()
    {
        // The content stream is disposed after reading, and a request with no body gives default.
        using var stream = Args.Request.Content;
        if (stream == null) return default;

        using var reader = new StreamReader(stream);
        var body = await reader.ReadToEndAsync();
        // Uses default serializer options, so property names must match in case, unlike the
        // router's typed POST handlers.
        return System.Text.Json.JsonSerializer.Deserialize<T>(body);
    }
}
