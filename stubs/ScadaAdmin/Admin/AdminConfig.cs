// Stand-in for the base SCADA platform's admin program: its configuration, kept in Config/ScadaAdminConfig.json.
using System.Text.Json;
using Scada.Config;

namespace Scada.Admin.Config
{
    public class AdminConfig
    {
        public const string DefaultFileName = "ScadaAdminConfig.json";

        public string Culture { get; set; } = "en-GB";

        /// <summary>
        /// The project file opened last, opened again at start.
        /// </summary>
        public string ProjectFileName { get; set; }

        /// <summary>
        /// The deployment profile: the local instance directory the configuration is uploaded to,
        /// with ScadaWeb/Config, ScadaWeb/Views and ScadaComm/Config below it.
        /// </summary>
        public string InstanceDir { get; set; }

        /// <summary>
        /// Options by section, such as Debug/ShowAllDeviceType.
        /// </summary>
        public Dictionary<string, OptionList> CustomOptions { get; set; } = [];

        /// <summary>
        /// Loads the file; a missing file gives the default configuration.
        /// </summary>
        public static AdminConfig Load(string fileName) =>
            File.Exists(fileName) ? JsonSerializer.Deserialize<AdminConfig>(File.ReadAllText(fileName)) : new();

        public void Save(string fileName)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            File.WriteAllText(fileName, JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}
