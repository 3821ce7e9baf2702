/*
 * Fetches five commands by name from the injected command center once, in the constructor, and
 * exposes each one's ExecuteCommand through a get-only property for the tool bar to bind to. The
 * properties keep the objects returned at that time.
 */
using QualeNia.AutoRegister;
using QualeNia.AutoRegister.Attributes;
using QualeNia.Commands;
using System.Windows.Input;

namespace SelroTor.ViewModels;

/// <summary>
/// The project and deployment commands of the tool bar, from the command center.
/// </summary>
[RegisterAsService(Lifetime.Singleton)]
public class ToolBarViewModel : ViewModelBase
{
    public ToolBarViewModel(ICommandCenter commandCenter)
    {
        // TopMenuViewModel asks for these same names, so the menu and the tool bar take their
        // commands from one source.
        OpenProject = commandCenter.GetOrDefaultCommand("OpenProject").ExecuteCommand;
        CloseProject = commandCenter.GetOrDefaultCommand("CloseProject").ExecuteCommand;
        Publish = commandCenter.GetOrDefaultCommand("Publish").ExecuteCommand;
        Load = commandCenter.GetOrDefaultCommand("Load").ExecuteCommand;
        DeployProfile = commandCenter.GetOrDefaultCommand("DeployProfile").ExecuteCommand;
    }

    public ICommand OpenProject { get; }
    public ICommand CloseProject { get; }
    public ICommand Publish { get; }
    public ICommand Load { get; }
    public ICommand DeployProfile { get; }
}
