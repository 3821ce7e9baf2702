/*
 * Reads ScadaServerConfig.json from the current project's server config directory into one
 * JsonObject at construction. It copies three sections into bindable properties and fills any
 * missing key with a default. Save first runs Verify and stops on the first error. Otherwise it
 * writes the properties back into that same JsonObject and rewrites the file. Keys and sections
 * that the model does not bind are kept, because the object read at load is the one written.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using QualeNia.AutoRegister;
using QualeNia.AutoRegister.Attributes;
using Scada.Admin.Extensions;
using Scada.Server.DataStorage;
using SelroTor.Commons;
using SelroTor.Messages;
using SelroTor.ViewManagers;
using System.Text.Json.Nodes;

namespace SelroTor.ViewModels.ServerConfig;

/// <summary>
/// The server's data sinks in the project's ScadaServer/Config/ScadaServerConfig.json, which
/// publishing copies to the instance: the real-time cache (MemoryCacheSink), the real-time store
/// (InfluxDBSink, left out of the file when disabled) and the statistics store (DatabaseSink).
/// </summary>
[RegisterAsService(Lifetime.Transient)]
public partial class DataStorageConfigViewModel : ViewModelBase
{
    public const string ConfigFileName = "ScadaServerConfig.json";
    private const string CacheSection = "MemoryCacheSink";
    private const string RealTimeSection = "InfluxDBSink";
    private const string StatisticsSection = "DatabaseSink";

    private readonly IAdminContext adminContext;
    private readonly IMessenger messenger;
    private readonly WindowManager windowManager;
    /// <summary>
    /// This object is read once, in the constructor, and Save writes it back. Any edits made to the
    /// file by something else after the screen opened are overwritten on save.
    /// </summary>
    private JsonObject config;

    [ObservableProperty] private bool _CacheEnable;
    [ObservableProperty] private CoverageCycle _CoverageCycle;
    [ObservableProperty] private bool _CacheString;
    [ObservableProperty] private bool _CacheStrucht;

    [ObservableProperty] private bool _RealTimeEnable;
    [ObservableProperty] private string _RealTimeAddress;
    [ObservableProperty] private string _RealTimeDataBase;
    [ObservableProperty] private string _RealTimeUser;
    [ObservableProperty] private string _RealTimePassword;
    [ObservableProperty] private SamplingInterval _SamplingInterval;
    /// <summary>
    /// The retention days are strings, so a text box can hold text that is not a number. Save then
    /// writes 30 in its place.
    /// </summary>
    [ObservableProperty] private string _RealTimeRetentionDays;

    [ObservableProperty] private bool _StatisticalEnable;
    [ObservableProperty] private DatabaseType _StatisticalDbType;
    [ObservableProperty] private string _StatisticalAddress;
    /// <summary>
    /// The port is a string as well. Verify rejects it when it is not numeric or not positive, but
    /// only for a server-based statistics store.
    /// </summary>
    [ObservableProperty] private string _StatisticalPort;
    [ObservableProperty] private string _StatisticalStorageDataBase;
    [ObservableProperty] private string _StatisticalUserName;
    [ObservableProperty] private string _StatisticalPassword;
    [ObservableProperty] private string _StatisticalRetentionDays;

    public DataStorageConfigViewModel(IAdminContext adminContext, IMessenger messenger, WindowManager windowManager)
    {
        this.adminContext = adminContext;
        this.messenger = messenger;
        this.windowManager = windowManager;
        Load();
    }

    /// <summary>
    /// The choices as the view's converters name them.
    /// </summary>
    public string[] CoverageCycles { get; } = ["15s", "30s", "60s"];
    public string[] SamplingIntervals { get; } = ["100ms", "200ms", "500ms", "1000ms", "2s", "5s", "10s", "30s"];
    public string[] StatisticalDbTypes { get; } = ["PosgresSQL", "MySQL", "SQLite"];

    /// <summary>
    /// The path is recomputed on each access, so it follows the current project.
    /// </summary>
    private string ConfigFile => Path.Combine(adminContext.CurrentProject.ServerConfigDir, ConfigFileName);

    private void Load()
    {
        config = JsonConfigFile.Read(ConfigFile);

        // A missing cache section is treated as an empty object, so every cache key takes its
        // default.
        JsonObject cache = config[CacheSection] as JsonObject ?? new JsonObject();
        CacheEnable = (bool?)cache["Enable"] ?? false;
        // The file stores seconds and the enum holds milliseconds. For example, 30 becomes 30000
        // and a missing key becomes 60000. The cast accepts values the enum does not define.
        CoverageCycle = (CoverageCycle)(((int?)cache["CacheDurationSeconds"] ?? 60) * 1000);
        CacheString = (bool?)cache["CacheString"] ?? false;
        CacheStrucht = (bool?)cache["CacheStrucht"] ?? false;

        JsonObject realTime = config[RealTimeSection] as JsonObject;
        // The real-time store has no Enable key. It counts as enabled exactly when its section
        // exists.
        RealTimeEnable = realTime != null;
        RealTimeAddress = realTime?["Url"]?.ToString() ?? "http://127.0.0.1:8086";
        RealTimeDataBase = realTime?["DbName"]?.ToString() ?? "";
        RealTimeUser = realTime?["User"]?.ToString() ?? "";
        RealTimePassword = realTime?["Password"]?.ToString() ?? "";
        // The sampling interval is stored in milliseconds and cast directly, with 1000 when the
        // key is missing.
        SamplingInterval = (SamplingInterval)((int?)realTime?["SampleIntervalMs"] ?? 1000);
        RealTimeRetentionDays = realTime?["RetentionDays"]?.ToString() ?? "30";

        JsonObject statistics = config[StatisticsSection] as JsonObject ?? new JsonObject();
        StatisticalEnable = (bool?)statistics["Enable"] ?? false;
        // DbType is parsed by name. A missing or unparsable value falls back to SQLite.
        StatisticalDbType = Enum.TryParse(statistics["DbType"]?.ToString(), out DatabaseType dbType) ? dbType : DatabaseType.SQLite;
        StatisticalAddress = statistics["Address"]?.ToString() ?? "";
        StatisticalPort = statistics["Port"]?.ToString() ?? "";
        StatisticalStorageDataBase = statistics["DataBaseName"]?.ToString() ?? "";
        StatisticalUserName = statistics["UserName"]?.ToString() ?? "";
        StatisticalPassword = statistics["Password"]?.ToString() ?? "";
        StatisticalRetentionDays = statistics["RetentionDays"]?.ToString() ?? "30";
    }

    /// <summary>
    /// The first field missing, in the order of the view; a SQLite statistics store needs no
    /// server.
    /// </summary>
    private DataErrorType? Verify()
    {
        // When statistics are disabled or use SQLite, none of their fields are checked.
        if (StatisticalEnable && StatisticalDbType != DatabaseType.SQLite)
        {
            if (string.IsNullOrWhiteSpace(StatisticalAddress))
                return DataErrorType.StatisticalStorageAddressNull;
            // "0", "-5", "abc" and an empty port all report the same PortNull error.
            if (!int.TryParse(StatisticalPort, out int port) || port <= 0)
                return DataErrorType.StatisticalStoragePortNull;
            if (string.IsNullOrWhiteSpace(StatisticalStorageDataBase))
                return DataErrorType.StatisticalStorageDataBaseNull;
        }
        // The real-time user and password are never checked.
        if (RealTimeEnable)
        {
            if (string.IsNullOrWhiteSpace(RealTimeAddress))
                return DataErrorType.RealTimeStoringAddressNull;
            if (string.IsNullOrWhiteSpace(RealTimeDataBase))
                return DataErrorType.RealTimeStoringDataBaseNull;
        }
        return null;
    }

    [RelayCommand]
    private void Save()
    {
        // When Verify returns null, the pattern fails and the save goes ahead. When it returns an
        // error, nothing is written.
        if (Verify() is DataErrorType error)
        {
            // The error is both broadcast through the messenger and shown in a dialog.
            messenger.Send(new MessageDataConfigVerify(error));
            windowManager.ShowMessage(this[error.ToString()], this["DataStorage"]);
            return;
        }

        JsonObject cache = JsonConfigFile.Section(config, CacheSection);
        cache["Enable"] = CacheEnable;
        // Only a defined cycle is written, converted back to seconds (15000 becomes 15). An
        // undefined one leaves the file's number as it was.
        if (Enum.IsDefined(CoverageCycle))
            cache["CacheDurationSeconds"] = (int)CoverageCycle / 1000;
        cache["CacheString"] = CacheString;
        cache["CacheStrucht"] = CacheStrucht;

        if (RealTimeEnable)
        {
            JsonObject realTime = JsonConfigFile.Section(config, RealTimeSection);
            // The URL and database name are trimmed. The user and password are written exactly as
            // typed.
            realTime["Url"] = RealTimeAddress.Trim();
            realTime["DbName"] = RealTimeDataBase.Trim();
            realTime["User"] = RealTimeUser;
            realTime["Password"] = RealTimePassword;
            realTime["SampleIntervalMs"] = (int)SamplingInterval;
            realTime["RetentionDays"] = int.TryParse(RealTimeRetentionDays, out int realTimeDays) ? realTimeDays : 30;
        }
        else
        {
            // Disabling removes the whole section, so the real-time settings shown on screen are
            // not kept. The next Load then reads the store as disabled.
            config.Remove(RealTimeSection);
        }

        JsonObject statistics = JsonConfigFile.Section(config, StatisticsSection);
        statistics["Enable"] = StatisticalEnable;
        statistics["DbType"] = StatisticalDbType.ToString();
        statistics["Address"] = StatisticalAddress;
        // A non-numeric port is written as JSON null. Verify lets this through only when
        // statistics are disabled or use SQLite.
        statistics["Port"] = int.TryParse(StatisticalPort, out int statisticalPort) ? statisticalPort : null;
        statistics["DataBaseName"] = StatisticalStorageDataBase;
        statistics["UserName"] = StatisticalUserName;
        statistics["Password"] = StatisticalPassword;
        statistics["RetentionDays"] = int.TryParse(StatisticalRetentionDays, out int statisticalDays) ? statisticalDays : 30;

        JsonConfigFile.Write(ConfigFile, config);
        windowManager.ShowMessage(this["SavedSuccessfully"], this["DataStorage"]);
    }
}
