namespace DocumentStorage.Dto
{
    /// <summary>
    /// Names a JSON data document by name and tag.
    /// </summary>
    public class JsonDataQueryDto
    {
        public string Name { get; set; }
        public string Tag { get; set; }
    }

    /// <summary>
    /// A JSON data document with its data.
    /// </summary>
    public class JsonDataDto : JsonDataQueryDto
    {
        public string Data { get; set; }
    }
}
