/*
 * Answers WebView2 resource requests from in-process handlers or from files on disk. Routes are
 * registered first through MapGet, MapPost, MapStaticFile and MapStaticFileHost. Handle is then
 * called for each request and tries GET templates, POST templates, static path prefixes and static
 * host mappings in that order, stopping at the first that applies. A handler exception becomes an
 * ApiResult.Fail JSON body, and a request that matches nothing gets a 404 only when its host
 * equals HostName; otherwise its response is left unset.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using ExtWebView2.Common.Models;
using Microsoft.Web.WebView2.Core;
using Scada.Extension.Converters;

namespace ExtWebView2.Common.Router;


public class WebViewRouter
{
    /// <summary>
    /// Kept as a list, so prefixes are tried in registration order and the first match wins.
    /// </summary>
    private readonly List<(string Path, string RootDir)> _staticRoutes = [];
    private readonly Dictionary<string, string> _staticHostMap = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Both route tables are keyed by template with case-insensitive keys, and mapping the same
    /// template again replaces its handler.
    /// </summary>
    private readonly Dictionary<string, WebGetHandler> _getRoutes = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, WebRouteHandler> _postRoutes = new(StringComparer.OrdinalIgnoreCase);
    public string HostName { get; }
    private readonly CoreWebView2 _core;

    private readonly JsonSerializerOptions _jsonSerializerOptions;

    public WebViewRouter(CoreWebView2 core, string hostName)
    {
        HostName = hostName;
        _core = core;
        // These options apply only to bodies read by the typed MapPost overload.
        _jsonSerializerOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
        };
        _jsonSerializerOptions.Converters.Add(new LocalDateTimeConverter());
        _jsonSerializerOptions.Converters.Add(new DoubleNaNNullConverter());
        _jsonSerializerOptions.Converters.Add(new FlexibleEnumJsonConverterFactory());
        _jsonSerializerOptions.Converters.Add(new FlexibleBoolJsonConverter());
        _jsonSerializerOptions.Converters.Add(new FlexibleArrayJsonConverterFactory());
    }

    public void MapGet(string path, WebGetHandler handler)
    {
        _getRoutes[path] = handler;
    }

    public void MapPost(string path, WebRouteHandler handler)
    {
        _postRoutes[path] = handler;
    }

    public void MapPost<T>(string path, WebPostHandler<T> handler)
    {
        // Wraps the typed handler so that the body is read and checked before the handler runs.
        _postRoutes[path] = e =>
        {
            var request = e.Request;
            T? inputObj = default;

            try
            {
                using var bodyStream = request.Content;
                // A request without content makes StreamReader throw, which lands in the catch
                // below and is reported as invalid JSON.
                using var reader = new StreamReader(bodyStream, System.Text.Encoding.UTF8);
                var bodyText = reader.ReadToEnd();
                inputObj = JsonSerializer.Deserialize<T>(bodyText, _jsonSerializerOptions);
            }
            catch (Exception ex)
            {
                // Failures are returned as a JSON body with HTTP status 200 and Code -1, so
                // callers must check Code rather than the status.
                return WebViewRouteResult.Json(_core, ApiResult.Fail("Invalid JSON: " + ex.Message));
            }

            if (inputObj is null)
            {
                // A body of literal null deserializes to null for reference types and is rejected
                // here.
                return WebViewRouteResult.Json(_core, ApiResult.Fail("Invalid or empty input."));
            }

            return handler(inputObj);
        };
    }


    public void MapStaticFile(string pathPrefix, string rootDir)
    {
        // A trailing slash is dropped, so "/static/" is stored as "/static".
        _staticRoutes.Add((pathPrefix.TrimEnd('/'), rootDir));
    }

    public void MapStaticFileHost(string host, string rootDir)
    {
        _staticHostMap[host] = rootDir;
    }

    public void Handle(CoreWebView2WebResourceRequestedEventArgs e)
    {
        var uri = new Uri(e.Request.Uri);
        // Methods other than GET and POST skip the route tables and go straight to the static
        // lookup.
        var method = e.Request.Method.ToUpperInvariant();
        var path = uri.LocalPath;

        e.Request.Headers.SetHeader("Access-Control-Allow-Origin", "*");

        WebRouteHandler? matchedPostHandler = null;
        switch (method)
        {
            case "GET":
                // When several templates match, the first one enumerated is used.
                foreach (var (template, getHandler) in _getRoutes)
                {
                    if (RouteTemplateMatch(template, path))
                    {
                        var ctx = new WebViewRouteContext(e);
                        // Handlers receive placeholder values merged with query values.
                        var parsedParams = ctx.GetRouteParameters(template);
                        try
                        {
                            e.Response = getHandler.Invoke(parsedParams);
                            return;
                        }
                        catch (Exception ex)
                        {
                            e.Response = WebViewRouteResult.Json(_core, ApiResult.Fail(ex.Message));
                            return;
                        }
                    }
                }

                break;
            case "POST":
                foreach (var (template, handler) in _postRoutes)
                {
                    if (RouteTemplateMatch(template, path))
                    {
                        matchedPostHandler = handler;
                        break;
                    }
                }

                break;
        }

        // The POST handler is called after the loop, so enumeration has finished before it runs.
        if (matchedPostHandler is not null)
        {
            // 直接交给控制器处理
            try
            {
                e.Response = matchedPostHandler(e);
            }
            catch (Exception ex)
            {
                e.Response = WebViewRouteResult.Json(_core, ApiResult.Fail(ex.Message));
            }

            return;
        }

        // 静态文件处理
        foreach (var (prefix, rootDir) in _staticRoutes)
        {
            // This is a plain prefix test, so "/static" also matches "/staticfiles/a.js".
            if (path.StartsWith(prefix, ignoreCase: true, culture: System.Globalization.CultureInfo.CurrentCulture))
            {
                var fileOnDisk = Path.Combine(rootDir, path.TrimStart('/'));
                // A matched prefix with no such file answers 404 instead of going on to the host
                // mappings.
                e.Response = File.Exists(fileOnDisk)
                    ? WebViewRouteResult.File(_core, fileOnDisk)
                    : WebViewRouteResult.NotFound(_core);
                return;
            }
        }

        // 基于hostName的静态文件处理
        if (_staticHostMap.TryGetValue(uri.Host, out var dynamicRootDir))
        {
            var filePath = Path.Combine(dynamicRootDir, uri.LocalPath.TrimStart('/'));
            e.Response = File.Exists(filePath)
                ? WebViewRouteResult.File(_core, filePath)
                : WebViewRouteResult.NotFound(_core);
            return;
        }

        // 否则返回404
        if (!uri.Host.Equals(HostName, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        e.Response = WebViewRouteResult.NotFound(_core);
    }

    /// <summary>
    /// Matches when template and path split into the same number of segments and every literal
    /// segment equals its counterpart, ignoring case; {placeholder} segments match anything. For
    /// example, /api/user/{id} matches /api/user/7 but not /api/user/7/x.
    /// </summary>
    private bool RouteTemplateMatch(string template, string path)
    {
        var templateParts = template.Trim('/').Split('/');
        var pathParts = path.Trim('/').Split('/');

        if (templateParts.Length != pathParts.Length)
            return false;

        for (int i = 0; i < templateParts.Length; i++)
        {
            if (!(templateParts[i].StartsWith("{") && templateParts[i].EndsWith("}")))
            {
                if (!templateParts[i].Equals(pathParts[i], StringComparison.OrdinalIgnoreCase))
                    return false;
            }
        }

        return true;
    }
}
