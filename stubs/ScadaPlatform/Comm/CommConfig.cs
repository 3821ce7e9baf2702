// Stand-in for the base SCADA platform: communicator configuration, contexts and storage.
using Scada.Comm.Config;
using Scada.Log;
using Scada.Storages;

namespace Scada.Comm.Config
{
    public class PollingOptions
    {
        public int Timeout { get; set; } = 1000;
        /// <summary>
        /// Pause after each request, in milliseconds.
        /// </summary>
        public int Delay { get; set; } = 200;

        /// <summary>
        /// Options with the default timeout and the default pause after each request.
        /// </summary>
        public static PollingOptions CreateWithDefaultDelay() => new();
    }

    public class DeviceConfig
    {
        public int DeviceNum { get; set; }
        public string Name { get; set; }
        public bool Active { get; set; } = true;
        /// <summary>
        /// The device's address as text, such as a server URL.
        /// </summary>
        public string StrAddress { get; set; }
        public PollingOptions PollingOptions { get; set; } = new();
    }

    public class LineConfig
    {
        public int CommLineNum { get; set; }
        public string Name { get; set; }
        public bool Active { get; set; } = true;
        public string Driver { get; set; }
        public List<DeviceConfig> DevicePolling { get; set; } = [];
    }
}

namespace Scada.Comm
{
    public class CommDirs : AppDirs
    {
    }
}

namespace Scada.Comm.Drivers
{
    /// <summary>
    /// What the communicator hands to its drivers.
    /// </summary>
    public interface ICommContext
    {
        CommDirs AppDirs { get; }
        ILog Log { get; }
        IStorage Storage { get; }
    }

    /// <summary>
    /// What a communication line hands to its devices.
    /// </summary>
    public interface ILineContext
    {
        int CommLineNum { get; }
        LineConfig LineConfig { get; }
        ILog Log { get; }
    }
}

namespace Scada.Storages
{
    public enum DataCategory
    {
        Config,
        View,
        Storage
    }

    /// <summary>
    /// Reads and writes the application's files by category.
    /// </summary>
    public interface IStorage
    {
        bool FileExists(DataCategory category, string path);
        string ReadText(DataCategory category, string path);
        void WriteText(DataCategory category, string path, string contents);
    }

    /// <summary>
    /// Storage in the directories of the application.
    /// </summary>
    public class FileStorage(AppDirs appDirs) : IStorage
    {
        public string GetFileName(DataCategory category, string path) => Path.Combine(category switch
        {
            DataCategory.Config => appDirs.ConfigDir,
            DataCategory.View => Path.Combine(appDirs.ExeDir, "Views"),
            _ => appDirs.StorageDir
        }, path);

        public bool FileExists(DataCategory category, string path) => File.Exists(GetFileName(category, path));
        public string ReadText(DataCategory category, string path) => File.ReadAllText(GetFileName(category, path));

        public void WriteText(DataCategory category, string path, string contents)
        {
            string fileName = GetFileName(category, path);
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            File.WriteAllText(fileName, contents);
        }
    }
}
