/*
 * Command that runs directly with an optional argument or through a WPF ICommand.
 */
using System.Windows.Input;

namespace QualeNia.Commands;

public interface IXvisualCommand
{
    void Execute(object parameter=null);

    ICommand ExecuteCommand { get; }
}
