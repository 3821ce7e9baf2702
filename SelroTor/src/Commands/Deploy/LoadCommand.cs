/*
 * Command that runs the main form's download-config handler with null sender and arguments,
 * resolving FrmMain from the container each time it executes. An observer on HasOpenedProject
 * updates the enabled flag.
 */
using DryIoc;
using PropertyChainObserver;
using Scada.Admin.App.Forms;
using QualeNia.AutoRegister.Attributes;
using QualeNia.Commands;
using QualeNia.Interfaces;

namespace SelroTor.Commands.Deploy;

/// <summary>
/// Enabled only while HasOpenedProject reports true. The flag starts false, and a non-bool value
/// also disables it.
/// </summary>
[RegisterAsCommand(Key = "Load")]
public class LoadCommand : CommandBase
{
    private readonly IProjectCore _projectCore;
    private readonly IContainer container;
    private bool _canExecute;
    public LoadCommand(IProjectCore projectCore, IContainer container)
    {
        _projectCore = projectCore;
        this.container = container;
        _projectCore.ObservePropertyChain(x => x.HasOpenedProject, x =>
        {
            // Every change of the observed value resets the flag and raises CanExecuteChanged, so
            // bound controls query again.
            _canExecute = x is bool b && b;
            RaiseCanExecuteChanged();
        });
    }
    public override void Execute(object parameter = null)
    {
        container.Resolve<FrmMain>().miDeployDownloadConfig_Click(null, null);
    }

    public override bool CanExecute(object parameter) => _canExecute;
}
