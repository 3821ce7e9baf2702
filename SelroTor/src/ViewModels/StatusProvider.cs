using CommunityToolkit.Mvvm.ComponentModel;
using QualeNia.Providers;

namespace SelroTor.ViewModels;

/// <summary>
/// The culture and the texts of the main window's title and status bar.
/// </summary>
public partial class StatusProvider : ObservableObject, IStatusProvider
{
    [ObservableProperty]
    private bool _SelectedInstanceVisible;

    [ObservableProperty]
    private string _SelectedInstance = "";

    [ObservableProperty]
    private bool _SelectedProfileVisible;

    [ObservableProperty]
    private string _SelectedProfile = "";

    [ObservableProperty]
    private string _Title = "";

    [ObservableProperty]
    private string _Culture = "";
}
