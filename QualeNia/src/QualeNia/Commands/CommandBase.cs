/*
 * Base for application commands: subclasses implement Execute and may override CanExecute, and a
 * RelayCommand wrapping both is exposed as ExecuteCommand for bindings.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Windows.Input;

namespace QualeNia.Commands;

public abstract class CommandBase : ObservableObject, IXvisualCommand
{
    private readonly RelayCommand<object> _relayCommand;

    public ICommand ExecuteCommand => _relayCommand;

    protected CommandBase()
    {
        // The method groups dispatch virtually, so ExecuteCommand runs the subclass overrides.
        _relayCommand = new(Execute, CanExecute);
    }

    public abstract void Execute(object? parameter = null);
    public virtual bool CanExecute(object? parameter)
    {
        return true;
    }

    protected void RaiseCanExecuteChanged()
    {
        _relayCommand.NotifyCanExecuteChanged();
    }
}
