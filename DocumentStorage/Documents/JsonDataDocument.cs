namespace DocumentStorage.Documents
{
    /// <summary>
    /// JSON data kept under a name and a tag.
    /// </summary>
    public class JsonDataDocument : Document
    {
        public string Tag { get; set; }
        public string Data { get; set; }
    }
}
