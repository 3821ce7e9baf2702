/*
 * JSON shapes for messages between the host and the editor page. Both types carry an id, an action
 * type and a typed payload under camel-case names. Message also carries a messageState field.
 */
using System.Text.Json.Serialization;

namespace Scada.Admin.Extensions.ExtSchemeEditor.Models
{
    public class Message<T>
    {
        [JsonPropertyName("id")]
        public string? Id { get; set; }
        [JsonPropertyName("actionType")]
        public string? ActionType { get; set; }
        [JsonPropertyName("payload")]
        public T? Payload { get; set; }
        [JsonPropertyName("messageState")]
        public MessageState MessageState { get; set; }
    }

    public class Request<T>
    {
        [JsonPropertyName("id")]
        public string? Id { get; set; }
        [JsonPropertyName("actionType")]
        public string? ActionType { get; set; }
        [JsonPropertyName("payload")]
        public T? Payload { get; set; }
    }
}
