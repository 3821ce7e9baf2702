using QualeNia.AutoRegister.Attributes;
using QualeNia.Commands;
using QualeNia.Interfaces;

namespace SelroTor.Commands.ViewModel
{
    /// <summary>
    /// Closes the open project with its documents. CancelClose tells the caller whether a document
    /// kept the project open.
    /// </summary>
    [RegisterAsCommand(Key = "CloseProject")]
    public class CloseProjectCommand : CommandBase
    {
        private readonly IProjectCore _projectCore;

        public CloseProjectCommand(IProjectCore projectCore)
        {
            _projectCore = projectCore;
        }

        public bool CancelClose { get; private set; }

        public override void Execute(object parameter = null)
        {
            _projectCore.CloseProject(out bool cancel);
            CancelClose = cancel;
        }
    }
}
