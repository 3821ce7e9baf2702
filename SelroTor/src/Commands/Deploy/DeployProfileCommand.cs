/*
 * Command that runs the main form's instance-profile deployment handler with null sender and
 * arguments, then passes a new LiveInstance to the deploy core's HandleDeploymentChanges. Both
 * FrmMain and the deploy core are resolved from the container each time it runs. An observer on
 * HasOpenedProject keeps the enabled flag current.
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
/// also disables the command.
/// </summary>
[RegisterAsCommand(Key = "DeployProfile")]
public class DeployProfileCommand : CommandBase
{
    private readonly IProjectCore _projectCore;
    private readonly IContainer container;
    private bool _canExecute;
    public DeployProfileCommand(IProjectCore projectCore, IContainer container)
    {
        _projectCore = projectCore;
        this.container = container;
        _projectCore.ObservePropertyChain(x => x.HasOpenedProject, x =>
        {
            // Raising CanExecuteChanged after every change makes bound controls query CanExecute
            // again.
            _canExecute = x is bool b && b;
            RaiseCanExecuteChanged();
        });
    }
    public override bool CanExecute(object parameter) => _canExecute;

    public override void Execute(object parameter = null)
    {
        // The form handler runs before the deploy core is notified.
        container.Resolve<FrmMain>().miDeployInstanceProfile_Click(null, null);
        container.Resolve<SelroTor.Interfaces.IDeployCore>().HandleDeploymentChanges(null, new Scada.Admin.App.Code.LiveInstance());
    }
}
