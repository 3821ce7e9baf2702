using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using QualeNia.AutoRegister;
using QualeNia.AutoRegister.Attributes;
using Scada.Data.Models.EventLogDomain;
using Scada.Server.AlarmRulesData;
using Scada.Server.Enums;
using SelroTor.Messages;
using SelroTor.ViewManagers;
using System.Collections.ObjectModel;

namespace SelroTor.ViewModels.SystemConfig;

/// <summary>
/// Edits a copy of one alarm: its text, level, matching and rules. Confirm builds the edited alarm
/// and closes the window.
/// </summary>
[RegisterAsService(Lifetime.Transient)]
public partial class AlarmEditViewModel : ViewModelBase
{
    private readonly IMessenger messenger;
    private readonly WindowManager windowManager;
    private Guid guid;

    [ObservableProperty]
    private string _AlarmContent = "";

    /// <summary>
    /// Where the text box of the alarm text has its caret, so placeholders go in there.
    /// </summary>
    [ObservableProperty]
    private int _AlarmContentCaretIndex;

    [ObservableProperty]
    private EventLevel _Alarmlevel;

    [ObservableProperty]
    private bool _IsMatchAll;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(RemoveRuleCommand))]
    private AlarmRuleDataConfig _SelectedRule;

    public AlarmEditViewModel(IMessenger messenger, WindowManager windowManager)
    {
        this.messenger = messenger;
        this.windowManager = windowManager;
    }

    public ObservableCollection<AlarmRuleDataConfig> Rules { get; } = [];

    public EventLevel[] Levels { get; } = Enum.GetValues<EventLevel>();

    public AlarmRule[] RuleKinds { get; } = Enum.GetValues<AlarmRule>();

    public RuleContentType[] ContentTypes { get; } = Enum.GetValues<RuleContentType>();

    public bool IsConfirmed { get; private set; }

    /// <summary>
    /// The edited alarm, once confirmed.
    /// </summary>
    public AlarmDataConfig Alarm { get; private set; }

    private bool HasSelectedRule => SelectedRule != null;

    public void Load(AlarmDataConfig alarm)
    {
        guid = alarm.Guid;
        AlarmContent = alarm.AlarmContent ?? "";
        Alarmlevel = alarm.Alarmlevel;
        IsMatchAll = alarm.IsMatchAll;
        Rules.Clear();
        foreach (var rule in alarm.AlarmRules)
        {
            Rules.Add(new AlarmRuleDataConfig
            {
                CnlID = rule.CnlID,
                SiteName = rule.SiteName,
                AlarmRule = rule.AlarmRule,
                JudgeContent = rule.JudgeContent,
                RuleContentType = rule.RuleContentType,
                PropertyName = rule.PropertyName,
                ArrayIndex = rule.ArrayIndex
            });
        }
    }

    /// <summary>
    /// Puts a channel placeholder, such as {chname:value}, at the caret of the alarm text.
    /// </summary>
    [RelayCommand]
    private void InsertPlaceholder(string placeholder)
    {
        int index = Math.Clamp(AlarmContentCaretIndex, 0, AlarmContent.Length);
        AlarmContent = AlarmContent.Insert(index, placeholder);
        AlarmContentCaretIndex = index + placeholder.Length;
    }

    [RelayCommand]
    private void AddRule()
    {
        var rule = new AlarmRuleDataConfig { AlarmRule = AlarmRule.Eq };
        Rules.Add(rule);
        SelectedRule = rule;
    }

    [RelayCommand(CanExecute = nameof(HasSelectedRule))]
    private void RemoveRule() => Rules.Remove(SelectedRule);

    /// <summary>
    /// An alarm needs a text and rules each naming a channel by number or name.
    /// </summary>
    [RelayCommand]
    private void Confirm()
    {
        if (string.IsNullOrWhiteSpace(AlarmContent))
        {
            windowManager.ShowMessage(this["AlarmContentEmpty"], this["AlarmEdit"]);
            return;
        }
        if (Rules.Count == 0 || Rules.Any(r => r.CnlID <= 0 && string.IsNullOrWhiteSpace(r.SiteName)))
        {
            windowManager.ShowMessage(this["AlarmRuleChannelEmpty"], this["AlarmEdit"]);
            return;
        }

        Alarm = new AlarmDataConfig
        {
            Guid = guid,
            AlarmContent = AlarmContent,
            Alarmlevel = Alarmlevel,
            IsMatchAll = IsMatchAll,
            AlarmRules = [.. Rules]
        };
        IsConfirmed = true;
        messenger.Send(new MessageAlarmEditClose());
    }

    [RelayCommand]
    private void Cancel() => messenger.Send(new MessageAlarmEditClose());
}
