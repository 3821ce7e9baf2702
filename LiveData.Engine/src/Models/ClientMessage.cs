using System.Text.Json;
using System.Text.Json.Serialization;

namespace LiveData.Engine.Models;
/// <summary>
/// WebSocket 消息结构
/// </summary>
public class ClientMessage
{
    /// <summary>
    /// ViewId is not checked for null before subscribing; the null-forgiving access passes a
    /// missing value on.
    /// </summary>
    [JsonPropertyName("viewId")]
    public string? ViewId { get; set; }
    
    [JsonPropertyName("token")]
    public string? Token { get; set; }
    
    /// <summary>
    /// LastPushTime and LastDataId are deserialized but not read by LiveDataController.
    /// </summary>
    [JsonPropertyName("lastPushTime")]
    public DateTime? LastPushTime { get; set; }
    
    [JsonPropertyName("lastDataId")]
    public Guid? LastDataId { get; set; }
}
