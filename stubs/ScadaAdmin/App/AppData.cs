// Stand-in for the base SCADA platform's admin program: its application data, the open project and the
// deployment types.
using System.Globalization;
using Scada.Admin.Config;
using Scada.Admin.Extensions;
using Scada.Admin.Project;
using Scada.Lang;
using Scada.Log;

namespace Scada.Admin.App
{
    /// <summary>
    /// The admin program's state between runs; the stand-in keeps none besides its configuration.
    /// </summary>
    public class AppState
    {
    }

    public class AppData : IAdminContext
    {
        public AdminConfig AppConfig { get; private set; } = new();
        public AdminDirs AppDirs { get; } = new();
        public ILog ErrLog { get; private set; }
        public AppState State { get; } = new();
        public string Culture { get; private set; } = "en-GB";
        public ScadaProject CurrentProject { get; private set; }
        public AdminEventAggregator EventAggregator { get; } = new();

        /// <summary>
        /// Raised after a project is opened or closed.
        /// </summary>
        public event EventHandler ProjectChanged;

        private string ConfigFileName => Path.Combine(AppDirs.ConfigDir, AdminConfig.DefaultFileName);

        /// <summary>
        /// Sets the directories, log, configuration and culture, then opens the last project or the
        /// sample project beside the program.
        /// </summary>
        public void Init(string exeDir)
        {
            AppDirs.Init(exeDir);
            ErrLog = new LogFile(Path.Combine(AppDirs.LogDir, "ScadaAdmin.log"));
            AppConfig = AdminConfig.Load(ConfigFileName);

            if (!string.IsNullOrEmpty(AppConfig.Culture))
                Culture = AppConfig.Culture;

            Locale.Culture = CultureInfo.GetCultureInfo(Culture);

            try
            {
                OpenProject(File.Exists(AppConfig.ProjectFileName) ? AppConfig.ProjectFileName :
                    Path.Combine(exeDir, "SampleProject", "SampleProject.json"));
            }
            catch (Exception ex)
            {
                ErrLog.WriteError(ex, "Error opening the project");
            }
        }

        /// <summary>
        /// Opens the project and remembers it in the configuration.
        /// </summary>
        public void OpenProject(string fileName)
        {
            CurrentProject = ScadaProject.Load(fileName);
            AppConfig.ProjectFileName = CurrentProject.FileName;
            SaveConfig();
            ProjectChanged?.Invoke(this, EventArgs.Empty);
        }

        public void CloseProject()
        {
            CurrentProject = null;
            ProjectChanged?.Invoke(this, EventArgs.Empty);
        }

        public void SaveConfig() => AppConfig.Save(ConfigFileName);
    }
}

namespace Scada.Admin.App.Code
{
    /// <summary>
    /// An instance the project is deployed to; the stand-in deploys to the local instance directory of
    /// its configuration instead.
    /// </summary>
    public class LiveInstance
    {
    }

    /// <summary>
    /// A form that changes deployment settings.
    /// </summary>
    public interface IDeploymentForm
    {
    }
}
