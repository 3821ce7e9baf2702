/*
 * Loads the alarms into an observable list at construction. Add and Edit open the alarm edit
 * dialog and use its result only when confirmed. Delete asks for a Yes/No confirmation. After
 * every change, Save replaces rulesData's alarm list with the whole collection and writes it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using QualeNia.AutoRegister;
using QualeNia.AutoRegister.Attributes;
using Scada.Admin.Extensions;
using Scada.Data.Models.EventLogDomain;
using Scada.Server.AlarmRulesData;
using SelroTor.Models;
using SelroTor.ViewManagers;
using SelroTor.Views.SystemConfig;
using System.Collections.ObjectModel;

namespace SelroTor.ViewModels.SystemConfig;

/// <summary>
/// The alarms of the project's server, kept in ScadaServer/Config/AlarmRules.json, the file the
/// server's alarm module reads once publishing has copied it to the instance. Each change is
/// written at once.
/// </summary>
[RegisterAsService(Lifetime.Transient)]
public partial class AlarmManagementViewModel : ViewModelBase
{
    private readonly IAdminContext adminContext;
    private readonly WindowManager windowManager;
    /// <summary>
    /// This model owns rulesData. It keeps whatever the load read, and Save refills its alarm list
    /// from Alarms before each write.
    /// </summary>
    private readonly AlarmRulesDataServer rulesData = new();

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(EditCommand), nameof(DeleteCommand))]
    private AlarmDataConfig _SelectedAlarm;

    public AlarmManagementViewModel(IAdminContext adminContext, WindowManager windowManager)
    {
        this.adminContext = adminContext;
        this.windowManager = windowManager;
        Load();
    }

    public ObservableCollection<AlarmDataConfig> Alarms { get; } = [];

    private string ConfigDir => adminContext.CurrentProject.ServerConfigDir;

    private bool HasSelectedAlarm => SelectedAlarm != null;

    private void Load()
    {
        // A missing file is not an error, so the load is simply skipped. If loading fails, the
        // message is shown, but Alarms is still filled from whatever rulesData holds.
        if (File.Exists(Path.Combine(ConfigDir, AlarmRulesDataServer.FileName)) && !rulesData.LoadFormFileName(ConfigDir, out string errMsg))
            windowManager.ShowMessage(errMsg, this["AlarmConfig"]);
        Alarms.Clear();
        Alarms.AddRange(rulesData.alarmDataSetting.AlarmDatas);
    }

    [RelayCommand]
    private void Add()
    {
        var edit = windowManager.ShowDialog<AlarmEditView, AlarmEditViewModel>(vm =>
            vm.Load(new AlarmDataConfig { Guid = Guid.NewGuid(), Alarmlevel = EventLevel.Warning }));
        if (edit.IsConfirmed)
        {
            Alarms.Add(edit.Alarm);
            Save();
        }
    }

    [RelayCommand(CanExecute = nameof(HasSelectedAlarm))]
    private void Edit()
    {
        // The index is taken before the dialog opens, so the edited alarm replaces the old one at
        // the same position. The dialog edits copies of the rules, so a cancel leaves the selected
        // alarm untouched.
        int index = Alarms.IndexOf(SelectedAlarm);
        var edit = windowManager.ShowDialog<AlarmEditView, AlarmEditViewModel>(vm => vm.Load(SelectedAlarm));
        if (edit.IsConfirmed)
        {
            Alarms[index] = edit.Alarm;
            Save();
        }
    }

    [RelayCommand(CanExecute = nameof(HasSelectedAlarm))]
    private void Delete()
    {
        // Any answer other than YesResult leaves the alarm in place.
        if (windowManager.ShowMessage(string.Format(this["DeleteAlarmConfirm"], SelectedAlarm.AlarmContent), this["AlarmConfig"],
            MessageViewType.YesNoType) == MessageViewResult.YesResult)
        {
            Alarms.Remove(SelectedAlarm);
            Save();
        }
    }

    private void Save()
    {
        // If the write fails, the error is shown, but Alarms keeps the change. The list on screen
        // and the file then differ.
        rulesData.alarmDataSetting.AlarmDatas.Clear();
        rulesData.alarmDataSetting.AlarmDatas.AddRange(Alarms);
        if (!rulesData.SaveToFileName(ConfigDir, out string errMsg))
            windowManager.ShowMessage(errMsg, this["AlarmConfig"]);
    }
}
