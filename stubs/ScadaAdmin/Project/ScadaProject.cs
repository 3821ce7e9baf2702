// Stand-in for the base SCADA platform's admin program: a project, a folder holding the project file, the
// configuration database, the views and the communicator's configuration.
using System.Text.Json;
using Scada.Comm;
using Scada.Comm.Config;
using Scada.CustomDataExt.Models;

namespace Scada.Admin.Project
{
    /// <summary>
    /// A project: the project file (JSON with its Name) with ConfigDatabase.json, the Views folder and the
    /// communicator folder ScadaComm beside it.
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
    }
}
