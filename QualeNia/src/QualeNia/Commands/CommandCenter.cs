/*
 * Singleton that looks up commands in the DryIoc container by service key or by type. Lookups
 * return null when nothing is registered, and the OrDefault variants return an EmptyCommand
 * instead. It also keeps a map of key gestures per command key, and wraps tool keys in a new
 * ToolCommand over the resolved IProjectCore.
 */
using DryIoc;
using System.Windows.Input;
using QualeNia.AutoRegister;
using QualeNia.AutoRegister.Attributes;
using QualeNia.Interfaces;

namespace QualeNia.Commands;

[RegisterAsService(Lifetime.Singleton, typeof(ICommandCenter))]
internal class CommandCenter : ICommandCenter
{
    private readonly IContainer container;
    private readonly Dictionary<string, KeyGesture> _shortcutsCommands;

    public CommandCenter(IContainer container)
    {
        this.container = container;
        _shortcutsCommands = new Dictionary<string, KeyGesture>();
    }

    public IXvisualCommand? GetCommand(string commandKey)
    {
        // Registration is checked first so an unknown key returns null rather than resolving.
        return container.IsRegistered<IXvisualCommand>(commandKey) ? container.Resolve<IXvisualCommand>(commandKey) : null;
    }
    /// <summary>
    /// This is a read-only view over the live map, so later registrations show through.
    /// </summary>
    public IReadOnlyDictionary<string, KeyGesture> ShortcutsCommands => _shortcutsCommands.AsReadOnly();

    public void RegisterShortcut(string key, KeyGesture gesture)
    {
        if (gesture is null)
        {
            return;
        }
        // A repeated key overwrites its gesture, and a null gesture leaves any existing entry
        // untouched.
        _shortcutsCommands[key] = gesture;
    }

    public IXvisualCommand GetOrDefaultCommand(string commandKey)
        => GetCommand(commandKey) ?? new EmptyCommand();

    public IXvisualCommand? GetCommand<T>() where T : IXvisualCommand
    {
        return container.IsRegistered<T>() ? (IXvisualCommand)container.Resolve<T>() : null;
    }

    public IXvisualCommand GetOrDefaultCommand<T>() where T : IXvisualCommand
        => GetCommand<T>() ?? new EmptyCommand();

    public IXvisualCommand GetToolCommand(string objKey)
    {
        return new ToolCommand(container.Resolve<IProjectCore>(), objKey);
    }
}
