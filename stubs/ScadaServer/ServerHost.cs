// Stand-in for the base platform's server host: creates the modules and sinks, calls their
// lifecycle and serves the contracts on Host:Port+1.
using System.Collections.Concurrent;
using System.Net;
using Autofac;
using Bridavel.DataSink;
using Bridavel.DatabaseSink;
using Bridavel.DatabaseSink.Interfaces;
using Bridavel.EventCenter;
using Bridavel.InfluxDBSink;
using Bridavel.InfluxDBSink.Interfaces;
using Bridavel.MemoryCacheSink;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using ProtoBuf.Grpc.Server;
using Scada.Data.Models;
using Scada.Log;
using Scada.Server.Config;
using Scada.Server.Interfaces;
using Scada.Server.Modules;

namespace Scada.Server.Host
{
    public class ServerHost : IServerContext, IAsyncDisposable
    {
        private readonly ConcurrentDictionary<int, CnlData> currentData = new();
        private IContainer container;
        private WebApplication app;

        public ServerHost(ServerHostConfig config, string exeDir, ILog log)
        {
            Config = config;
            Log = log;
            ServerDirs dirs = new();
            dirs.Init(exeDir);
            AppDirs = dirs;
            ConfigDatabase = new ConfigDatabase { CnlTable = config.Channels };
        }

        public ServerHostConfig Config { get; }
        public ILog Log { get; }
        public AppDirs AppDirs { get; }
        public ConfigDatabase ConfigDatabase { get; }
        public IReadOnlyList<ModuleLogic> Modules { get; private set; } = [];
        public CommandQueue Commands { get; } = new();

        public CnlData GetCurrentData(int cnlNum) => currentData.GetValueOrDefault(cnlNum);

        public ILifetimeScope Scope => container;

        /// <summary>
        /// Builds the container the way the parts register themselves, starts modules and sinks,
        /// then serves the contracts.
        /// </summary>
        public async Task StartAsync()
        {
            var builder = new ContainerBuilder();
            builder.RegisterInstance(Log).As<ILog>();
            builder.RegisterInstance(this).As<IServerContext>().ExternallyOwned();
            builder.RegisterInstance((ServerDirs)AppDirs);
            builder.RegisterInstance(new ServerConfig { GeneralOptions = { ProjectName = Config.ProjectName } });
            builder.AddEventCenter();
            builder.RegisterType<DataSinkManager>().SingleInstance();

            foreach (string typeName in Config.Modules)
                builder.RegisterModule((Autofac.Core.IModule)Activator.CreateInstance(Type.GetType(typeName, true)));

            if (Config.MemoryCacheSink != null)
            {
                builder.RegisterInstance(Config.MemoryCacheSink);
                builder.RegisterType<Bridavel.MemoryCacheSink.MemoryCacheSink>().As<IMemoryCacheSink, ICurrentDataSink>().SingleInstance();
            }
            if (Config.DatabaseSink is { Enable: true })
            {
                Config.DatabaseSink.ProjectName ??= Config.ProjectName;
                builder.RegisterInstance(Config.DatabaseSink);
                builder.RegisterType<Bridavel.DatabaseSink.DatabaseSink>().As<IDatabaseSink, ICurrentDataSink>().SingleInstance();
            }
            if (Config.InfluxDBSink != null)
            {
                builder.RegisterInstance(Config.InfluxDBSink);
                builder.RegisterType<Bridavel.InfluxDBSink.InfluxDBSink>().As<IInfluxDBSink, ICurrentDataSink>().SingleInstance();
            }

            container = builder.Build();
            Modules = container.Resolve<IEnumerable<ModuleLogic>>().ToList();
            foreach (ModuleLogic module in Modules)
                module.OnServiceStart();

            if (container.TryResolve(out IDatabaseSink databaseSink))
                await databaseSink.StartSchedulerAsync();
            if (container.TryResolve(out IInfluxDBSink influxSink))
                await influxSink.StartSchedulerAsync();

            var webBuilder = WebApplication.CreateSlimBuilder();
            webBuilder.Logging.ClearProviders();
            webBuilder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Parse(Config.Host), Config.Port + 1,
                o => o.Protocols = HttpProtocols.Http2));
            webBuilder.Services.AddCodeFirstGrpc(o => o.MaxReceiveMessageSize = o.MaxSendMessageSize = 128 * 1024 * 1024);
            webBuilder.Services.AddSingleton(new CollectorIngestionService(this));
            webBuilder.Services.AddSingleton(new WebInteractionService(this));
            webBuilder.Services.AddSingleton(new QueryService(this));
            app = webBuilder.Build();
            app.MapGrpcService<CollectorIngestionService>();
            app.MapGrpcService<WebInteractionService>();
            app.MapGrpcService<QueryService>();
            await app.StartAsync();
            Log.WriteAction($"Server started, contracts on {Config.Host}:{Config.Port + 1}");
        }

        /// <summary>
        /// Waits until the program is asked to stop (Ctrl+C or SIGTERM).
        /// </summary>
        public Task WaitForShutdownAsync() => app.WaitForShutdownAsync();

        /// <summary>
        /// Passes a slice through the modules into the current data and every sink.
        /// </summary>
        public async Task ProcessSliceAsync(Slice slice)
        {
            slice.Timestamp = slice.Timestamp.EnsureUtcKind();
            slice.CnlNums ??= [];
            slice.Data ??= [];

            foreach (ModuleLogic module in Modules)
                module.OnCurrentDataProcessing(slice);

            var batch = new List<Models.CnlDataItem>();
            for (int i = 0; i < Math.Min(slice.CnlNums.Length, slice.Data.Length); i++)
            {
                currentData[slice.CnlNums[i]] = slice.Data[i];
                batch.Add(new Models.CnlDataItem { CnlNum = slice.CnlNums[i].ToString(), Data = slice.Data[i] });
            }

            await container.Resolve<DataSinkManager>().WriteAsync(batch, slice.Timestamp);

            foreach (ModuleLogic module in Modules)
                module.OnCurrentDataProcessed(slice);
        }

        public async ValueTask DisposeAsync()
        {
            if (app != null)
                await app.DisposeAsync();

            foreach (ModuleLogic module in Modules)
                module.OnServiceStop();

            container?.Dispose();
            Log.WriteAction("Server stopped");
        }
    }
}
