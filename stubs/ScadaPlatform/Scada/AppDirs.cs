// Stand-in for the base SCADA platform: application directories.
namespace Scada
{
    public class AppDirs
    {
        public string ExeDir { get; protected set; } = "";
        public string ConfigDir { get; protected set; } = "";
        public string LogDir { get; protected set; } = "";
        public string StorageDir { get; protected set; } = "";
        public string LangDir { get; protected set; } = "";

        /// <summary>
        /// Sets the directories below the executable directory.
        /// </summary>
        public virtual void Init(string exeDir)
        {
            ExeDir = exeDir;
            ConfigDir = Path.Combine(exeDir, "Config");
            LogDir = Path.Combine(exeDir, "Log");
            StorageDir = Path.Combine(exeDir, "Storage");
            LangDir = Path.Combine(exeDir, "Lang");
        }
    }
}
