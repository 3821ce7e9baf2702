/*
 * XAML behavior action that hands the trigger's event argument straight to a bound Command, as
 * both the CanExecute check and the Execute argument.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Input;

namespace QualeNia.Extensions;

public class InvokeCommandWithEventArgsAction : TriggerAction<DependencyObject>
{
    /// <summary>
    /// A dependency property, so Command can be data-bound in XAML.
    /// </summary>
    public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register(
                nameof(Command),
                typeof(ICommand),
                typeof(InvokeCommandWithEventArgsAction));

    public ICommand? Command
    {
        get => (ICommand?)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    protected override void Invoke(object parameter)
    {
        // When Command is null, the trigger is ignored.
        if (Command?.CanExecute(parameter) ?? false)
        {
            Command.Execute(parameter);
        }
    }
}
