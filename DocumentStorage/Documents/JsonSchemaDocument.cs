using System.Text.Json;
using System.Text.Json.Serialization;
using FreeSql.DataAnnotations;

namespace DocumentStorage.Documents
{
    /// <summary>
    /// A JSON schema with its description and tags; the tags are stored as a JSON array.
    /// </summary>
    public class JsonSchemaDocument : Document
    {
        public string SchemaJson { get; set; }
        public string Description { get; set; }

        [Column(IsIgnore = true)]
        public List<string> Tags
        {
            get => string.IsNullOrEmpty(TagsJson) ? [] : JsonSerializer.Deserialize<List<string>>(TagsJson);
            set => TagsJson = JsonSerializer.Serialize(value ?? []);
        }

        [JsonIgnore]
        public string TagsJson { get; set; }
    }
}
