using System.Text.Json.Serialization;

namespace LiveData.Engine.Models;

/// <summary>
/// 事件日志订阅选项
/// </summary>
public sealed class EventlogSubscribeOptions
{
    /// <summary>
    /// The same token is checked on the first message before subscribing; a null token is passed to
    /// the token check as is.
    /// </summary>
    [JsonPropertyName("token")]
    public string? Token { get; set; }

    /// <summary>
    /// 默认拉取最新的事件日志，从此时间点开始
    /// </summary>
    [JsonPropertyName("since")]
    public DateTime? Since { get; set; }

    /// <summary>
    /// 恢复订阅时使用的事件日志ID
    /// </summary>
    [JsonPropertyName("lastEventId")]
    public Guid? LastEventId { get; set; }

    /// <summary>
    /// 是否拉取历史事件日志
    /// </summary>
    [JsonPropertyName("init")]
    public bool? Init { get; set; } = false;
}
