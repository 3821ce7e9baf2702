/*
 * Looks up commands by string key or by command type, fetches tool commands by object key, and
 * keeps a readable registry of keyboard shortcuts by key.
 */
using System.Collections.Generic;
using System.Windows.Input;

namespace QualeNia.Commands;

public interface ICommandCenter
{
    IXvisualCommand GetCommand(string commandKey);

    IXvisualCommand GetOrDefaultCommand(string commandKey);

    IXvisualCommand GetCommand<T>() where T : IXvisualCommand;

    IXvisualCommand GetOrDefaultCommand<T>() where T : IXvisualCommand;

    IXvisualCommand GetToolCommand(string objKey);

    void RegisterShortcut(string key, KeyGesture gesture);

    IReadOnlyDictionary<string, KeyGesture> ShortcutsCommands { get; }

}
