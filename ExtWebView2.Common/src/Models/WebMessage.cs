using System.Text.Json;
using System.Text.Json.Serialization;

namespace ExtWebView2.Common.Models;

/// <summary>
/// A missing "data" field leaves Data as a default JsonElement whose ValueKind is Undefined.
/// </summary>
public class WebMessage
{
    // Front-end sends the action name (can be camel-cased in TypeScript).
    [JsonPropertyName("action")] public string Action { get; set; }

    // Unique id so the back-end / front-end can correlate request and response.
    [JsonPropertyName("messageId")] public string MessageId { get; set; }

    // Raw data kept as JsonElement so we can convert it later to the expected type.
    [JsonPropertyName("data")] public JsonElement Data { get; set; }
}

public class WebMessage<T>
{
    // Front-end sends the action name (can be camel-cased in TypeScript).
    [JsonPropertyName("action")] public string Action { get; set; }

    // Unique id so the back-end / front-end can correlate request and response.
    [JsonPropertyName("messageId")] public string MessageId { get; set; }

    /// <summary>
    /// Typed variant with the same JSON names, so one payload binds to either class; Data is
    /// deserialized straight into T.
    /// </summary>
    [JsonPropertyName("data")] public T Data { get; set; }
}

/// <summary>
/// The response returns the correlating id under "requestId", not "messageId", so the front end
/// must match on that name.
/// </summary>
public class WebMessageResponse
{
    // Front-end sends the action name (can be camel-cased in TypeScript).
    [JsonPropertyName("action")] public string Action { get; set; }

    // Unique id so the back-end / front-end can correlate request and response.
    [JsonPropertyName("requestId")] public string RequestId { get; set; }

    // Status code
    [JsonPropertyName("status")] public int Status { get; set; }

    // Raw data kept as JsonElement so we can convert it later to the expected type.
    [JsonPropertyName("data")] public JsonElement Data { get; set; }
}
