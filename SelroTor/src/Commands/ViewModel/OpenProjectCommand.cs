using Microsoft.Win32;
using QualeNia.AutoRegister.Attributes;
using QualeNia.Commands;
using QualeNia.Interfaces;

namespace SelroTor.Commands.ViewModel
{
    /// <summary>
    /// Asks for a project file and opens it in place of the open project.
    /// </summary>
    [RegisterAsCommand(Key = "OpenProject")]
    public class OpenProjectCommand : CommandBase
    {
        private readonly IProjectCore _projectCore;

        public OpenProjectCommand(IProjectCore projectCore)
        {
            _projectCore = projectCore;
        }

        public override void Execute(object parameter = null)
        {
            var dialog = new OpenFileDialog { Filter = "Project (*.json)|*.json" };
            if (dialog.ShowDialog() == true)
                _projectCore.OpenProject(dialog.FileName);
        }
    }
}
