using System.Text.Json;
using System.Text.Json.Nodes;

namespace SelroTor.Commons
{
    /// <summary>
    /// Reads and writes a JSON configuration file as a tree, so that the IDE changes only the
    /// settings it edits and keeps the others.
    /// </summary>
    public static class JsonConfigFile
    {
        /// <summary>
        /// A missing file reads as an empty object.
        /// </summary>
        public static JsonObject Read(string fileName) =>
            File.Exists(fileName) ? JsonNode.Parse(File.ReadAllText(fileName))?.AsObject() ?? new JsonObject() : new JsonObject();

        public static void Write(string fileName, JsonObject root)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            File.WriteAllText(fileName, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        }

        /// <summary>
        /// The object under the name, added when missing.
        /// </summary>
        public static JsonObject Section(JsonObject root, string name)
        {
            if (root[name] is not JsonObject section)
                root[name] = section = new JsonObject();
            return section;
        }
    }
}
