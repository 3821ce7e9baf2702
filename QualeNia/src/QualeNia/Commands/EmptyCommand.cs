using CommunityToolkit.Mvvm.Input;

namespace QualeNia.Commands
{
    public partial class EmptyCommand : CommandBase
    {
        private bool Disabled { get; set; } = false;

        /// <summary>
        /// Execute does nothing. The generated command's CanExecute reads Disabled, which stays
        /// false.
        /// </summary>
        [RelayCommand(CanExecute =nameof(Disabled))]
        public override void Execute(object? parameter = null)
        {
        }

        /// <summary>
        /// The base command, which IXvisualCommand.ExecuteCommand returns, reads Disabled as well.
        /// </summary>
        public override bool CanExecute(object? parameter) => Disabled;
    }
}
