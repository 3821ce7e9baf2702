/*
 * Edits the web's settings by reading two JSON files into trees when the view model is constructed
 * and showing four of their values as text. The project must already be open at that point,
 * because the file paths come from its WebDir. Save checks every value before it writes anything,
 * then puts the edited values into the trees and writes both files back. Keys the view does not
 * edit are kept.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Scada.Admin.Extensions;
using SelroTor.Commons;
using SelroTor.ViewManagers;
using System.Text.Json.Nodes;

namespace SelroTor.ViewModels.ApplicationOptionNode;

/// <summary>
/// The web's settings in the project's ScadaWeb folder, which publishing copies to the instance:
/// the token lifetime in Config/BridavelApplictionOptionConfig.json, the web's address and the
/// server it connects to in appsettings.json.
/// </summary>
public partial class WebConfigViewModel : ViewModelBase
{
    public const string OptionFileName = "BridavelApplictionOptionConfig.json";
    public const string AppSettingsFileName = "appsettings.json";

    private readonly IAdminContext adminContext;
    private readonly WindowManager windowManager;
    /// <summary>
    /// The whole trees are kept so that Save writes unedited keys back unchanged.
    /// </summary>
    private JsonObject options;
    private JsonObject appSettings;

    [ObservableProperty]
    private string _TokenExpireMinutes;

    [ObservableProperty]
    private string _Urls;

    [ObservableProperty]
    private string _ServerHost;

    [ObservableProperty]
    private string _ServerPort;

    public WebConfigViewModel(IAdminContext adminContext, WindowManager windowManager)
    {
        this.adminContext = adminContext;
        this.windowManager = windowManager;
        Load();
    }

    private string OptionFile => Path.Combine(adminContext.CurrentProject.WebDir, "Config", OptionFileName);

    private string AppSettingsFile => Path.Combine(adminContext.CurrentProject.WebDir, AppSettingsFileName);

    private void Load()
    {
        options = JsonConfigFile.Read(OptionFile);
        appSettings = JsonConfigFile.Read(AppSettingsFile);
        // A missing option shows as 30, the web's own default. A missing ConnectionOptions section
        // makes Host and Port show as empty.
        TokenExpireMinutes = options["TokenExpireMinutes"]?.ToString() ?? "30";
        Urls = appSettings["Urls"]?.ToString() ?? "";
        ServerHost = appSettings["ConnectionOptions"]?["Host"]?.ToString() ?? "";
        ServerPort = appSettings["ConnectionOptions"]?["Port"]?.ToString() ?? "";
    }

    [RelayCommand]
    private void Save()
    {
        // The checks run in order, and the first failure shows a message and writes nothing. For
        // example, "0" or "abc" is rejected, while "45" passes.
        if (!int.TryParse(TokenExpireMinutes, out int minutes) || minutes <= 0)
        {
            windowManager.ShowMessage(this["TokenExpireMinutesInvalid"], this["WebConfig"]);
            return;
        }
        // The port must be between 1 and 65535, so an empty port fails here before the address
        // check.
        if (!int.TryParse(ServerPort, out int port) || port <= 0 || port > 65535)
        {
            windowManager.ShowMessage(this["PortInvalid"], this["WebConfig"]);
            return;
        }
        if (string.IsNullOrWhiteSpace(Urls) || string.IsNullOrWhiteSpace(ServerHost))
        {
            windowManager.ShowMessage(this["AddressEmpty"], this["WebConfig"]);
            return;
        }

        // The token lifetime and the port are written as JSON numbers, not as strings.
        options["TokenExpireMinutes"] = minutes;
        appSettings["Urls"] = Urls.Trim();
        // ConnectionOptions is created when it is missing or is not an object.
        JsonObject connection = JsonConfigFile.Section(appSettings, "ConnectionOptions");
        connection["Host"] = ServerHost.Trim();
        connection["Port"] = port;
        // The option file is written first, and Write creates the Config folder if it does not
        // exist.
        JsonConfigFile.Write(OptionFile, options);
        JsonConfigFile.Write(AppSettingsFile, appSettings);
        windowManager.ShowMessage(this["SavedSuccessfully"], this["WebConfig"]);
    }
}
