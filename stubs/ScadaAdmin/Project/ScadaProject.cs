// Stand-in for the base SCADA platform's admin program: a project, a folder holding the project file, the
// configuration database, the views and the communicator's configuration.
using System.Text.Json;
using System.Text.Json.Nodes;
using Scada.Comm;
using Scada.Comm.Config;
using Scada.CustomDataExt.Models;

namespace Scada.Admin.Project
{
    /// <summary>
    /// A project: the project file (JSON with its Name) with ConfigDatabase.json, the Views folder and the
    /// folders ScadaComm, ScadaServer and ScadaWeb of the communicator's, server's and web's settings beside it.
    /// </summary>
    public class ScadaProject
    {
        public string Name { get; set; }
        public string FileName { get; private set; }
        public string ProjectDir { get; private set; }
        public string ConfigDatabaseFile => Path.Combine(ProjectDir, ConfigDatabase.DefaultFileName);
        public ConfigDatabase ConfigDatabase { get; private set; }
        public ProjectViews Views { get; private set; }

        /// <summary>
        /// The communicator's directories; ConfigDir holds ScadaCommConfig.json and the driver configs.
        /// </summary>
        public CommDirs CommDirs { get; } = new();

        /// <summary>
        /// The server's configuration directory: ScadaServerConfig.json with the data sink options, and
        /// the alarm rules AlarmRules.json.
        /// </summary>
        public string ServerConfigDir => Path.Combine(ProjectDir, "ScadaServer", "Config");

        /// <summary>
        /// The web's directory: appsettings.json, and Config/BridavelApplictionOptionConfig.json.
        /// </summary>
        public string WebDir => Path.Combine(ProjectDir, "ScadaWeb");

        public static ScadaProject Load(string fileName)
        {
            fileName = Path.GetFullPath(fileName);
            ScadaProject project = JsonSerializer.Deserialize<ScadaProject>(File.ReadAllText(fileName));
            project.FileName = fileName;
            project.ProjectDir = Path.GetDirectoryName(fileName);
            project.ConfigDatabase = ConfigDatabase.Load(project.ConfigDatabaseFile);
            project.Views = new ProjectViews(Path.Combine(project.ProjectDir, "Views"));
            project.CommDirs.Init(Path.Combine(project.ProjectDir, "ScadaComm"));
            return project;
        }

        /// <summary>
        /// Reads the communication lines with their devices from the communicator's configuration.
        /// </summary>
        public List<LineConfig> LoadCommLines()
        {
            CommFile commFile = JsonSerializer.Deserialize<CommFile>(
                File.ReadAllText(Path.Combine(CommDirs.ConfigDir, "ScadaCommConfig.json")));
            commFile.Lines.ForEach(line => line.DevicePolling = line.Devices);
            return [.. commFile.Lines];
        }

        /// <summary>
        /// Adds tag-to-channel entries to the device's Cnls in the communicator's configuration, and gives the
        /// device the polling options when it has none.
        /// </summary>
        public void SaveDeviceCnls(int deviceNum, Dictionary<string, int> cnls, PollingOptions pollingOptions)
        {
            string fileName = Path.Combine(CommDirs.ConfigDir, "ScadaCommConfig.json");
            JsonNode root = JsonNode.Parse(File.ReadAllText(fileName));
            JsonNode device = root["Lines"].AsArray().SelectMany(line => line["Devices"].AsArray())
                .First(d => (int)d["DeviceNum"] == deviceNum);
            JsonObject deviceCnls = device["Cnls"] as JsonObject ?? [];

            foreach (var (tagCode, cnlNum) in cnls)
                deviceCnls[tagCode] = cnlNum;

            device["Cnls"] = deviceCnls;
            device["PollingOptions"] ??= JsonSerializer.SerializeToNode(pollingOptions);
            File.WriteAllText(fileName, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        }

        private class CommLine : LineConfig
        {
            public List<DeviceConfig> Devices { get; set; } = [];
        }

        private class CommFile
        {
            public List<CommLine> Lines { get; set; } = [];
        }
    }

    /// <summary>
    /// The project's views: ConfigFile is the view tree Views.json, each view's scheme is a JSON file in ViewDir.
    /// </summary>
    public class ProjectViews(string viewDir)
    {
        public string ViewDir { get; } = viewDir;
        public string ConfigFile => Path.Combine(ViewDir, "Views.json");

        public List<ViewMeta> Load() =>
            JsonSerializer.Deserialize<List<ViewMeta>>(File.ReadAllText(ConfigFile), JsonSerializerOptions.Web);

        public void Save(List<ViewMeta> views) =>
            File.WriteAllText(ConfigFile, JsonSerializer.Serialize(views, new JsonSerializerOptions(JsonSerializerOptions.Web) { WriteIndented = true }));
    }
}
