/*
 * Reads and writes VideoProviderConfig as indented camelCase JSON, where a path names either the
 * file itself or an existing directory holding VideoProvider.json. Load returns a fresh default
 * when the file is absent or its JSON is the literal null, and Save creates any missing parent
 * directory before writing.
 */
using System.Text.Json;

namespace VideoProvider.Common.Config
{
    public static class ConfigManager
    {
        public const string ConfigFileName = "VideoProvider.json";
        /// <summary>
        /// Load and Save share these options so names match both ways, e.g. Enabled is written and
        /// read as "enabled".
        /// </summary>
        private static readonly JsonSerializerOptions _options = new()
        {
            WriteIndented = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };

        private static string ResolvePath(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) throw new ArgumentException("配置路径不能为空。", nameof(path));
            // A path that does not exist yet is taken as a file path, not a directory.
            if (Directory.Exists(path))
            {
                return Path.Combine(path, ConfigFileName);
            }
            return path;
        }

        public static VideoProviderConfig Load(string path)
        {
            string filePath = ResolvePath(path);
            if (!File.Exists(filePath))
            {
                return VideoProviderConfig.Default;
            }
            string json = File.ReadAllText(filePath);
            var config = JsonSerializer.Deserialize<VideoProviderConfig>(json, _options);
            return config ?? VideoProviderConfig.Default;
        }

        public static void Save(string path, VideoProviderConfig config)
        {
            string filePath = ResolvePath(path);
            string? directory = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            string json = JsonSerializer.Serialize(config, _options);
            File.WriteAllText(filePath, json);
        }
    }
}
