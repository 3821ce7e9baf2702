// Stand-in for the base platform's server host: its configuration, read from Config/ScadaServerConfig.json.
using System.Text.Json;
using System.Text.Json.Serialization;
using Bridavel.DatabaseSink.Infrastructure;
using Bridavel.InfluxDBSink.Infrastructure;
using Bridavel.MemoryCacheSink;
using Scada.Data.Entities;

namespace Scada.Server.Host
{
    /// <summary>
    /// Project, channel table, users, module list and data sinks of the server. A sink without
    /// options is not created.
    /// </summary>
    public class ServerHostConfig
    {
        public const string DefaultFileName = "ScadaServerConfig.json";

        public string ProjectName { get; set; } = "default";
        public string Host { get; set; } = "127.0.0.1";
        /// <summary>
        /// The contracts are served on Port + 1.
        /// </summary>
        public int Port { get; set; } = 10000;
        public List<Cnl> Channels { get; set; } = [];
        public List<User> Users { get; set; } = [];
        /// <summary>
        /// Autofac modules registering ModuleLogic classes, as assembly-qualified type names.
        /// </summary>
        public List<string> Modules { get; set; } = [];
        public MemoryCacheSinkOptions MemoryCacheSink { get; set; }
        public DatabaseSinkOptions DatabaseSink { get; set; }
        public InfluxDBSinkOptions InfluxDBSink { get; set; }

        public static ServerHostConfig Load(string fileName)
        {
            var options = new JsonSerializerOptions { Converters = { new JsonStringEnumConverter() } };
            return JsonSerializer.Deserialize<ServerHostConfig>(File.ReadAllText(fileName), options);
        }
    }
}
