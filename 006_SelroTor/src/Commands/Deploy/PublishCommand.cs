using DataBaseStorage;
using DryIoc;
using PropertyChainObserver;
using Scada.Admin.App.Forms;
using QualeNia.AutoRegister.Attributes;
using QualeNia.Commands;
using QualeNia.Interfaces;

namespace SelroTor.Commands.Deploy;

/// <summary>
/// Uses the same gating as the other deploy commands: the flag starts false and follows
/// HasOpendProject, and a non-bool value counts as false.
/// </summary>
[RegisterAsCommand(Key = "Publish")]
public class PublishCommand : CommandBase
{
    private readonly IProjectCore _projectCore;
    private readonly IContainer container;
    private readonly StaticDataContext _dataContext;
    private bool _canExecute;

    public PublishCommand(IProjectCore projectCore, IContainer container, StaticDataContext dataContext)
    {
        _projectCore = projectCore;
        this.container = container;
        _dataContext = dataContext;
        _projectCore.ObservePropertyChain(x => x.HasOpendProject, x =>
        {
            _canExecute = x is bool b && b;
            RaiseCanExecuteChanged();
        });
    }

    public override void Execute(object paramter = null)
    {
        // Reuses the FrmMain upload-config menu handler with a null sender and null event args.
        container.Resolve<FrmMain>().miDeployUploadConfig_Click(null, null);
    }

    public override bool CanExecute(object parameter) => _canExecute;
}
