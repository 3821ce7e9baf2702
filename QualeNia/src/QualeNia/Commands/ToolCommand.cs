/*
 * A command that can run only while the project core reports an opened project. Running it
 * broadcasts an InvokeToolMessage carrying its key on the default weak-reference messenger.
 */
using QualeNia.Interfaces;   // 接口定义在 QualeNia
using QualeNia.Messages.ToolMessages;
using CommunityToolkit.Mvvm.Messaging;
using PropertyChainObserver;
using System.Linq.Expressions;
using System.Text.Json;

namespace QualeNia.Commands;

public class ToolCommand : CommandBase
{
    private readonly IProjectCore _projectCore;          // 接口，非具体类
    private readonly string Key;
    /// <summary>
    /// Stays false until OnHasOpenedProjectChanged receives a value.
    /// </summary>
    private bool _canExecute = false;
    public ToolCommand(IProjectCore projectCore, string key)
    {
        _projectCore = projectCore;
        Key = key;
        _projectCore.ObservePropertyChain(x => x.HasOpenedProject, b=> OnHasOpenedProjectChanged(b));
    }

    public override void Execute(object? parameter = null)
    {
        WeakReferenceMessenger.Default.Send(new InvokeToolMessage(Key));
    }

    public override bool CanExecute(object? parameter)
    {
        return _canExecute;
    }
    private void OnHasOpenedProjectChanged(object x)
    {
        // Only a boxed true enables the command, so null or any non-bool value disables it.
        _canExecute = x is true;
        RaiseCanExecuteChanged();
    }
}
