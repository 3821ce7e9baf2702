/*
 * Gathers the main menu's commands from the injected command center in the constructor and exposes
 * each one's ExecuteCommand as a get-only property for binding. Project, exit and deployment
 * commands come through GetOrDefaultCommand, and the screen commands come through GetToolCommand.
 */
using QualeNia.AutoRegister;
using QualeNia.AutoRegister.Attributes;
using QualeNia.Commands;
using System.Windows.Input;

namespace SelroTor.ViewModels;

/// <summary>
/// The commands of the main menu, from the command center; the tool commands open the IDE's screens
/// while a project is open.
/// </summary>
[RegisterAsService(Lifetime.Singleton)]
public class TopMenuViewModel : ViewModelBase
{
    public TopMenuViewModel(ICommandCenter commandCenter)
    {
        OpenProject = commandCenter.GetOrDefaultCommand("OpenProject").ExecuteCommand;
        CloseProject = commandCenter.GetOrDefaultCommand("CloseProject").ExecuteCommand;
        // The property is named Exit, but the key looked up in the command center is
        // "ExitApplication". Bindings use the property name, and the lookup uses the key.
        Exit = commandCenter.GetOrDefaultCommand("ExitApplication").ExecuteCommand;
        Publish = commandCenter.GetOrDefaultCommand("Publish").ExecuteCommand;
        Load = commandCenter.GetOrDefaultCommand("Load").ExecuteCommand;
        DeployProfile = commandCenter.GetOrDefaultCommand("DeployProfile").ExecuteCommand;
        // The seven commands from here on use GetToolCommand, not GetOrDefaultCommand. Each string
        // is the key looked up, so it must match a name the command center knows.
        ApplicationOptions = commandCenter.GetToolCommand("ApplicationOptions").ExecuteCommand;
        AlarmConfig = commandCenter.GetToolCommand("AlarmConfig").ExecuteCommand;
        Users = commandCenter.GetToolCommand("Users").ExecuteCommand;
        Roles = commandCenter.GetToolCommand("Roles").ExecuteCommand;
        StructTemplates = commandCenter.GetToolCommand("StructTemplates").ExecuteCommand;
        MaterialLists = commandCenter.GetToolCommand("MaterialLists").ExecuteCommand;
        DeviceData = commandCenter.GetToolCommand("DeviceData").ExecuteCommand;
    }

    public ICommand OpenProject { get; }
    public ICommand CloseProject { get; }
    public ICommand Exit { get; }
    public ICommand Publish { get; }
    public ICommand Load { get; }
    public ICommand DeployProfile { get; }
    public ICommand ApplicationOptions { get; }
    public ICommand AlarmConfig { get; }
    public ICommand Users { get; }
    public ICommand Roles { get; }
    public ICommand StructTemplates { get; }
    public ICommand MaterialLists { get; }
    public ICommand DeviceData { get; }
}
