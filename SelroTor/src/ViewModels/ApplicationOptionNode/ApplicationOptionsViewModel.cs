using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DryIoc;
using Prism.Navigation.Regions;
using Scada.Admin.App;
using Scada.Config;
using SelroTor.Interfaces;
using SelroTor.Models;
using SelroTor.ViewManagers;
using SelroTor.ViewModels.Messages.ProjectMessages;
using SelroTor.Views.ApplicationOptionNode;
using SelroTor.Views.ServerConfig;

namespace SelroTor.ViewModels.ApplicationOptionNode;

/// <summary>
/// The admin program's own options, kept in its configuration file, and the option pages of the
/// project: the web's and the server's data storage, shown one at a time.
/// </summary>
public partial class ApplicationOptionsViewModel : ViewModelBase
{
    private const string DebugSection = "Debug";
    private const string ShowAllDeviceTypeOption = "ShowAllDeviceType";

    private readonly AppData appData;

    [ObservableProperty]
    private OptionPage _SelectedPage;

    [ObservableProperty]
    private object _CurrentPage;

    /// <summary>
    /// The region manager is not needed: the pages are shown in the view's content control.
    /// </summary>
    public ApplicationOptionsViewModel(IRegionManager regionManager)
    {
        appData = IOCHelper.Container.Resolve<AppData>();
        Pages = [new OptionPage(this["WebConfig"], typeof(WebConfigView)), new OptionPage(this["DataStorage"], typeof(DataStorageConfigView))];
        // The pages show the files of the open project, so a closed project's page is dropped.
        WeakReferenceMessenger.Default.Register<ApplicationOptionsViewModel, ProjectOnClosedMessage>(this, (recipient, _) => recipient.SelectedPage = null);
    }

    public List<OptionPage> Pages { get; }

    public string Culture
    {
        get => appData.AppConfig.Culture;
        set => appData.AppConfig.Culture = value;
    }

    /// <summary>
    /// The deployment profile: the instance directory the project is published to.
    /// </summary>
    public string InstanceDir
    {
        get => appData.AppConfig.InstanceDir;
        set => appData.AppConfig.InstanceDir = value;
    }

    public bool ShowAllDeviceType
    {
        get => appData.AppConfig.CustomOptions.TryGetValue(DebugSection, out OptionList options) &&
            options.TryGetValue(ShowAllDeviceTypeOption, out string value) && value.ToLower() == "true";
        set
        {
            if (!appData.AppConfig.CustomOptions.TryGetValue(DebugSection, out OptionList options))
                appData.AppConfig.CustomOptions[DebugSection] = options = new OptionList();
            options[ShowAllDeviceTypeOption] = value ? "true" : "false";
        }
    }

    /// <summary>
    /// Each page is resolved anew, so it reads its files again.
    /// </summary>
    partial void OnSelectedPageChanged(OptionPage value)
    {
        CurrentPage = value == null ? null : IOCHelper.Container.Resolve(value.ViewType);
    }

    [RelayCommand]
    private void Save()
    {
        appData.SaveConfig();
        IOCHelper.Container.Resolve<IDeployCore>().LoadDeploymentConfig();
        IOCHelper.Container.Resolve<WindowManager>().ShowMessage(this["SavedSuccessfully"], this["ApplicationOptions"]);
    }
}
