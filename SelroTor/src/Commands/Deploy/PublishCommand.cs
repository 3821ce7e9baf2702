using DataBaseStorage;
using DocumentStorage;
using DryIoc;
using PropertyChainObserver;
using Scada.Admin.App;
using Scada.Admin.App.Forms;
using QualeNia.AutoRegister.Attributes;
using QualeNia.Commands;
using QualeNia.Interfaces;

namespace SelroTor.Commands.Deploy;

/// <summary>
/// Uses the same gating as the other deploy commands: the flag starts false and follows
/// HasOpenedProject, and a non-bool value counts as false.
/// </summary>
[RegisterAsCommand(Key = "Publish")]
public class PublishCommand : CommandBase
{
    private readonly IProjectCore _projectCore;
    private readonly IContainer container;
    private readonly StaticDataContext _dataContext;
    private readonly DocumentContext _documentContext;
    private bool _canExecute;

    public PublishCommand(IProjectCore projectCore, IContainer container, StaticDataContext dataContext,
        DocumentContext documentContext)
    {
        _projectCore = projectCore;
        this.container = container;
        _dataContext = dataContext;
        _documentContext = documentContext;
        _projectCore.ObservePropertyChain(x => x.HasOpenedProject, x =>
        {
            _canExecute = x is bool b && b;
            RaiseCanExecuteChanged();
        });
    }

    public override void Execute(object parameter = null)
    {
        // Reuses the FrmMain upload-config menu handler with a null sender and null event args.
        container.Resolve<FrmMain>().miDeployUploadConfig_Click(null, null);

        // The instance's web reads the users, roles and documents edited here from ScadaWeb/Storage; a
        // database made on first use is not there until then.
        string instanceDir = container.Resolve<AppData>().AppConfig.InstanceDir;
        if (string.IsNullOrEmpty(instanceDir))
            return;
        string storageDir = Path.Combine(instanceDir, "ScadaWeb", "Storage");
        Directory.CreateDirectory(storageDir);
        foreach (string fileName in new[] { _dataContext.FileName, _documentContext.FileName }.Where(File.Exists))
            File.Copy(fileName, Path.Combine(storageDir, Path.GetFileName(fileName)), true);
    }

    public override bool CanExecute(object parameter) => _canExecute;
}
