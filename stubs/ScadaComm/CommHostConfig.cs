// Stand-in for the base platform's communicator: its configuration, read from Config/ScadaCommConfig.json.
using System.Text.Json;
using Scada.Client;
using Scada.Comm.Config;

namespace Scada.Comm.Host
{
    public class DeviceHostConfig : DeviceConfig
    {
        /// <summary>
        /// Channel number of each tag code whose value goes to the server.
        /// </summary>
        public Dictionary<string, int> Cnls { get; set; } = [];
    }

    public class LineHostConfig : LineConfig
    {
        public List<DeviceHostConfig> Devices { get; set; } = [];
    }

    /// <summary>
    /// The server to send data to and the communication lines with their devices.
    /// </summary>
    public class CommHostConfig
    {
        public const string DefaultFileName = "ScadaCommConfig.json";

        public ConnectionOptions Server { get; set; } = new();
        public List<LineHostConfig> Lines { get; set; } = [];

        public static CommHostConfig Load(string fileName) =>
            JsonSerializer.Deserialize<CommHostConfig>(File.ReadAllText(fileName));
    }
}
