/*
 * A message dialog's model. The constructor fixes the text, the title and the set of buttons, and
 * presets Result. Each button command records its answer and then raises CloseEvent, so closing is
 * left to the event's subscribers.
 */
using CommunityToolkit.Mvvm.Input;
using ScadaAdminPresentation.ViewModels.Interfaces;
using SelroTor.Models;

namespace SelroTor.ViewModels.Dialogs;

/// <summary>
/// A message with the buttons of its type: Yes; Yes and No; or Yes, No and Cancel.
/// </summary>
public partial class IDEDialogViewModel : ViewModelBase, ICloseEvent, ITitle
{
    public IDEDialogViewModel(string content, string title, MessageViewType viewType)
    {
        Content = content;
        Title = title;
        ViewType = viewType;
        // Result is preset to the least affirmative answer of the button set. If no command runs,
        // a YesNoType dialog reports NoResult and a YesNoCancelType dialog reports CancelResult.
        // Any other type also falls to CancelResult.
        Result = viewType switch
        {
            MessageViewType.YesType => MessageViewResult.YesResult,
            MessageViewType.YesNoType => MessageViewResult.NoResult,
            _ => MessageViewResult.CancelResult
        };
    }

    public event EventHandler CloseEvent;

    public string Content { get; }

    public string Title { get; }

    public MessageViewType ViewType { get; }

    /// <summary>
    /// OK for a plain message, Yes for a question.
    /// </summary>
    public string YesText => ViewType == MessageViewType.YesType ? this["DialogConfrim"] : this["DialogYes"];

    /// <summary>
    /// The No button shows for both YesNoType and YesNoCancelType.
    /// </summary>
    public bool IsNoVisible => ViewType != MessageViewType.YesType;

    public bool IsCancelVisible => ViewType == MessageViewType.YesNoCancelType;

    public MessageViewResult Result { get; private set; }

    [RelayCommand]
    private void Yes() => Close(MessageViewResult.YesResult);

    [RelayCommand]
    private void No() => Close(MessageViewResult.NoResult);

    [RelayCommand]
    private void Cancel() => Close(MessageViewResult.CancelResult);

    private void Close(MessageViewResult result)
    {
        // Result is set before the event is raised, so a handler that reads Result during the
        // close sees the chosen answer.
        Result = result;
        CloseEvent?.Invoke(this, EventArgs.Empty);
    }
}
