/*
 * Runs the close-project command, then shuts the application down unless that command reports
 * CancelClose.
 */
using CommunityToolkit.Mvvm.Input;
using System.Windows;
using QualeNia.AutoRegister.Attributes;
using QualeNia.Commands;

namespace SelroTor.Commands.ViewModel
{
    [RegisterAsCommand(Key = "ExitApplication")]
    partial class ExitCommand : CommandBase, IXvisualCommand
    {
        private readonly ICommandCenter _commandCenter;
        public ExitCommand(ICommandCenter commandCenter)
        {
            _commandCenter = commandCenter;
        }

        /// <summary>
        /// The attribute makes the MVVM toolkit generate a command property that wraps this method
        /// in the partial class.
        /// </summary>
        [RelayCommand]
        public override void Execute(object parameter = null)
        {
            _commandCenter.GetCommand<CloseProjectCommand>().Execute(null);

            // If the registered command is not a CloseProjectCommand, the cast yields null and the
            // application is not shut down.
            var closeProjectCommand = _commandCenter.GetCommand<CloseProjectCommand>() as CloseProjectCommand;
            if (closeProjectCommand != null && !closeProjectCommand.CancelClose)
            {
                Application.Current.Shutdown();
            }
        }
    }
}
