// Stand-in for the base SCADA platform: driver and device logic base classes with device tags and data.
using Scada.Comm.Config;
using Scada.Comm.Drivers;
using Scada.Data.Models;
using Scada.Log;
using Scada.Storages;

namespace Scada.Comm.Devices
{
    public enum DeviceStatus
    {
        Undefined,
        Normal,
        Error
    }

    public class DeviceTag
    {
        public string Code { get; init; }
        public string Name { get; init; }
    }

    public class TagGroup(string name = "")
    {
        public string Name { get; } = name;
        public List<DeviceTag> DeviceTags { get; } = [];

        public DeviceTag AddTag(string code, string name)
        {
            DeviceTag tag = new() { Code = code, Name = name };
            DeviceTags.Add(tag);
            return tag;
        }
    }

    public class DeviceTags
    {
        public List<TagGroup> TagGroups { get; } = [];

        public IEnumerable<DeviceTag> All => TagGroups.SelectMany(g => g.DeviceTags);

        public void AddGroup(TagGroup tagGroup) => TagGroups.Add(tagGroup);
    }

    /// <summary>
    /// Current values of a device's tags, each with a status: 1 is valid, 0 undefined.
    /// </summary>
    public class DeviceData
    {
        private readonly Dictionary<string, (object Value, int Stat)> data = [];

        public void Set(string tagCode, object value, int stat = 1)
        {
            lock (data)
                data[tagCode] = (value, stat);
        }

        public void Set<T>(string tagCode, T value, int stat = 1) => Set(tagCode, (object)value, stat);

        public bool TryGet(string tagCode, out object value, out int stat)
        {
            lock (data)
            {
                bool found = data.TryGetValue(tagCode, out var item);
                (value, stat) = item;
                return found;
            }
        }

        /// <summary>
        /// Marks every value undefined.
        /// </summary>
        public void Invalidate()
        {
            lock (data)
            {
                foreach (string code in data.Keys.ToList())
                    data[code] = (null, 0);
            }
        }
    }

    /// <summary>
    /// A device on a communication line; the line calls the handlers in the platform's order.
    /// </summary>
    public abstract class DeviceLogic
    {
        protected DeviceLogic(ICommContext commContext, ILineContext lineContext, DeviceConfig deviceConfig)
        {
            CommContext = commContext;
            LineContext = lineContext;
            DeviceConfig = deviceConfig;
            Log = lineContext.Log;
            Storage = commContext.Storage;
        }

        public ICommContext CommContext { get; }
        public ILineContext LineContext { get; }
        public DeviceConfig DeviceConfig { get; }
        public ILog Log { get; }
        public IStorage Storage { get; }
        public int DeviceNum => DeviceConfig.DeviceNum;
        public string Title => $"[{DeviceNum}] {DeviceConfig.Name}";
        public DeviceTags DeviceTags { get; } = new();
        public DeviceData DeviceData { get; } = new();
        public DeviceStatus DeviceStatus { get; set; }
        public bool CanSendCommands { get; protected set; }
        public bool ConnectionRequired { get; protected set; } = true;
        public string RemoteUrl { get; protected set; }
        public DateTime LastSessionTime { get; protected set; }
        public DateTime LastCommandTime { get; protected set; }
        public bool LastRequestOK { get; protected set; }

        public virtual void OnCommLineStart() { }
        public virtual void OnCommLineTerminate() { }
        public virtual void InitDeviceTags() { }
        public virtual void InitDeviceData() { }

        public virtual void Session()
        {
            LastSessionTime = DateTime.UtcNow;
        }

        public virtual void SendCommand(TeleCommand cmd)
        {
            LastCommandTime = DateTime.UtcNow;
            Log.WriteAction($"{Title}: command {cmd.CmdCode} ({cmd.CmdNum})");
        }

        protected void SleepPollingDelay() => Thread.Sleep(DeviceConfig.PollingOptions.Delay);

        protected void FinishRequest() { }

        /// <summary>
        /// Sets the device status by the last request's outcome.
        /// </summary>
        protected void FinishSession() => DeviceStatus = LastRequestOK ? DeviceStatus.Normal : DeviceStatus.Error;

        protected void FinishCommand() { }
    }
}

namespace Scada.Comm.Drivers
{
    using Scada.Comm.Devices;

    /// <summary>
    /// A driver: it creates the device logic of the devices on its lines.
    /// </summary>
    public abstract class DriverLogic(ICommContext commContext)
    {
        public ICommContext CommContext { get; } = commContext;
        public ILog Log => CommContext.Log;
        public abstract string Code { get; }
        public abstract DeviceLogic CreateDevice(ILineContext lineContext, DeviceConfig deviceConfig);
    }
}

namespace Scada.Comm.Devices
{
    /// <summary>
    /// A channel a driver proposes for its tags.
    /// </summary>
    public class CnlPrototype
    {
        public bool Active { get; set; } = true;
        public string Code { get; set; }
        public string TagCode { get; set; }
        public string Name { get; set; }
        public int CnlTypeID { get; set; }
        public int? DataTypeID { get; set; }
        public int EventMask { get; set; }
        /// <summary>
        /// The tag's number, for a channel whose tag has no code.
        /// </summary>
        public int? TagNum { get; set; }
        /// <summary>
        /// The number of elements of an array channel.
        /// </summary>
        public int? DataLen { get; set; }
        public int CnlNum { get; set; }
        public int? ObjNum { get; set; }
        public int? DeviceNum { get; set; }
        public bool FormulaEnabled { get; set; }
        public string InFormula { get; set; }
        public string OutFormula { get; set; }
        public int? FormatID { get; set; }
        public int? OutFormatID { get; set; }
        public int? QuantityID { get; set; }
        public int? UnitID { get; set; }
        public int? LimID { get; set; }
        public int? ArchiveMask { get; set; }
        public string QuantityCode { get; set; }
        public string FormatCode { get; set; }
        public string OutFormatCode { get; set; }
        public string UnitCode { get; set; }
    }
}
