/*
 * Builds WebView2 resource responses: camel-cased JSON, SVG text, a file from disk with a MIME
 * type chosen by extension, and a plain-text 404. Each body is a stream passed to
 * CreateWebResourceResponse along with a header string in "Name: value" form. Every result except
 * the 404 also gets an Access-Control-Allow-Origin: * header.
 */
using System.Text.Json;
using Microsoft.Web.WebView2.Core;

namespace ExtWebView2.Common.Router;

public static class WebViewRouteResult
{
    public static CoreWebView2WebResourceResponse Json<T>(CoreWebView2 core, T result)
    {
        // Camel-case naming turns ApiResult.Message into "message" in the output.
        var options = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };
        var json = System.Text.Json.JsonSerializer.Serialize(result, options);
        var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(json));
        var response = core.Environment.CreateWebResourceResponse(stream, 200, "OK", "Content-Type: application/json");
        AddCors(response);
        return response;
    }
    
    public static CoreWebView2WebResourceResponse Svg(CoreWebView2 core, string content, string id)
    {
        var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(content));
        var response = core.Environment.CreateWebResourceResponse(
            stream,
            200,
            "OK",
            "Content-Type: image/svg+xml");
        AddCors(response);
        return response;
    }
    
    public static CoreWebView2WebResourceResponse File(CoreWebView2 core, string path)
    {
        // The opened file stream is handed to the response and is not disposed here. A missing or
        // locked file makes OpenRead throw.
        var stream = System.IO.File.OpenRead(path);
        var mimeType = GetMimeType(path);
        var response = core.Environment.CreateWebResourceResponse(
            stream,
            200,
            "OK",
            $"Content-Type: {mimeType}");
        AddCors(response);
        return response;
    }

    public static CoreWebView2WebResourceResponse NotFound(CoreWebView2 core)
    {
        // Unlike the other results, no CORS header is added.
        var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes("404 Not Found"));
        return core.Environment.CreateWebResourceResponse(
            stream,
            404,
            "Not Found",
            "Content-Type: text/plain");
    }
    
    private static void AddCors(CoreWebView2WebResourceResponse response)
    {
        response.Headers.AppendHeader("Access-Control-Allow-Origin", "*");
    }

    private static string GetMimeType(string file)
    {
        // Matching uses the lower-cased extension, so photo.JPG maps to image/jpeg. A .jpeg or
        // .htm file, or any unlisted extension, falls back to application/octet-stream.
        return Path.GetExtension(file)
            .ToLower() switch
        {
            ".html" => "text/html",
            ".js" => "application/javascript",
            ".css" => "text/css",
            ".json" => "application/json",
            ".svg" => "image/svg+xml",
            ".png" => "image/png",
            ".jpg" => "image/jpeg",
            _ => "application/octet-stream"
        };
    }
}
