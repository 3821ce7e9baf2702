/*
 * ICommand that resolves its real target by key on every call, so the target can be registered
 * after binding.
 */
using System;
using System.Windows.Input;

namespace QualeNia.Commands;

public class DeferredCommand(string key, Func<string, ICommand> commandResolver) : ICommand
{
    private readonly string _key = key;
    private readonly Func<string, ICommand> _commandResolver = commandResolver;

    /// <summary>
    /// A missing target reads as not executable.
    /// </summary>
    public bool CanExecute(object? parameter) => _commandResolver(_key)?.CanExecute(parameter) ?? false;

    public void Execute(object? parameter)
    {
        var cmd = _commandResolver(_key);
        // A null or refusing target makes Execute a silent no-op.
        if (cmd?.CanExecute(parameter) == true)
        {
            cmd.Execute(parameter);
        }
    }

    // 不支持动态状态更新
    public event EventHandler? CanExecuteChanged { add { } remove { } }
}
