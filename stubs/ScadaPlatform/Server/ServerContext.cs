// Stand-in for the base SCADA platform: what the server hands to its modules.
using Scada.Data.Entities;
using Scada.Data.Models;
using Scada.Server.Models;

namespace Scada.Server.Models
{
    /// <summary>
    /// One channel's value as handed to the data sinks; CnlNum is the channel number as text.
    /// </summary>
    public class CnlDataItem
    {
        public string CnlNum { get; set; }
        public CnlData Data { get; set; }
    }
}

namespace Scada.Server
{
    /// <summary>
    /// The server's directories; the data directory sits beside the instance directory.
    /// </summary>
    public class ServerDirs : AppDirs
    {
        public string InstanceDir { get; protected set; } = "";
        public string DataDir { get; protected set; } = "";

        public override void Init(string exeDir)
        {
            base.Init(exeDir);
            InstanceDir = Path.TrimEndingDirectorySeparator(exeDir);
            DataDir = Path.Combine(Path.GetDirectoryName(InstanceDir) ?? InstanceDir, "Data");
        }
    }

    public class ConfigDatabase
    {
        public List<Cnl> CnlTable { get; set; } = [];
    }
}

namespace Scada.Server.Config
{
    public class GeneralOptions
    {
        public string ProjectName { get; set; }
    }

    public class ServerConfig
    {
        public GeneralOptions GeneralOptions { get; set; } = new();
    }
}

namespace Scada.Server.Interfaces
{
    public interface IServerContext
    {
        AppDirs AppDirs { get; }
        ConfigDatabase ConfigDatabase { get; }
        CnlData GetCurrentData(int cnlNum);
    }

    /// <summary>
    /// Receives every batch of current data the server processes.
    /// </summary>
    public interface ICurrentDataSink
    {
        Task WriteAsync(List<CnlDataItem> batch, DateTime sliceTimestamp);
    }
}

namespace Scada.Server.Modules
{
    using Scada.Server.Interfaces;

    /// <summary>
    /// Base of the server's modules; the server calls the handlers in its own order.
    /// </summary>
    public abstract class ModuleLogic
    {
        private readonly Lazy<IServerContext> lazyServerContext;

        protected ModuleLogic(Lazy<IServerContext> lazyServerContext)
        {
            this.lazyServerContext = lazyServerContext;
        }

        protected IServerContext ServerContext => lazyServerContext.Value;

        public abstract string Code { get; }

        public virtual void OnServiceStart() { }
        public virtual void OnServiceStop() { }
        public virtual void OnCurrentDataProcessing(Slice slice) { }
        public virtual void OnCurrentDataProcessed(Slice slice) { }
    }
}
