/*
 * Rebuilds the device list from the open project on construction and on the Refresh command: each
 * polling entry of each communication line becomes one item, paired with the configuration
 * database channels whose DeviceNum matches the device's number. Refresh clears the list and then
 * selects the first item.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using QualeNia.AutoRegister;
using QualeNia.AutoRegister.Attributes;
using Scada.Admin.Extensions;
using Scada.Data.Entities;
using System.Collections.ObjectModel;

namespace SelroTor.ViewModels.CommConfig;

/// <summary>
/// The project's communication devices, named as in the project tree ("[number] name"), each with
/// its line, driver and the channels of the configuration database bound to it.
/// </summary>
[RegisterAsService(Lifetime.Transient)]
public partial class DeviceDataViewModel : ViewModelBase
{
    private readonly IAdminContext adminContext;

    [ObservableProperty]
    private DeviceItem _SelectedDevice;

    public DeviceDataViewModel(IAdminContext adminContext)
    {
        this.adminContext = adminContext;
        // Filled here so the list is ready when the view first binds.
        Refresh();
    }

    public ObservableCollection<DeviceItem> Devices { get; } = [];

    [RelayCommand]
    private void Refresh()
    {
        // Cleared first, so a repeated Refresh replaces the items rather than appending to them.
        Devices.Clear();
        var project = adminContext.CurrentProject;
        foreach (var line in project.LoadCommLines())
        {
            foreach (var device in line.DevicePolling)
            {
                Devices.Add(new DeviceItem(
                    $"[{device.DeviceNum}] {device.Name}",
                    $"[{line.CommLineNum}] {line.Name}",
                    line.Driver,
                    project.ConfigDatabase.CnlTable.Where(c => c.DeviceNum == device.DeviceNum).ToList()));
            }
        }
        // Stays null when the project has no devices.
        SelectedDevice = Devices.FirstOrDefault();
    }

    public record DeviceItem(string Name, string Line, string Driver, List<Cnl> Channels);
}
