/*
 * A device view that opens a local database file, whose path comes from the config directory, the
 * comm line number and the device number. It keeps one DataSourceContext for its whole life.
 * ShowProperties resolves a dock manager from the container and passes it the document name,
 * CreateView as the view factory, and the device name. CreateView builds a grid view whose view
 * model shares that context. GetCnlPrototypes reads every record from the same context and turns
 * them into channel prototypes.
 */
using DrvLocalPersister.Common;
using DrvLocalPersister.Shared;
using DryIoc;
using FreeSql;
using Scada.Comm;
using Scada.Comm.Config;
using Scada.Comm.Devices;
using Scada.Comm.Drivers;
using System.Windows;
using QualeNia.Interfaces;
using SelroTor.ViewModels;

namespace DrvLocalPersister.View;

public class DevLocalPersisterView : DeviceView
{
    readonly DataSourceContext db;

    /// <summary>
    /// Initializes a new instance of the class.
    /// </summary>
    public DevLocalPersisterView(DriverView parentView, LineConfig lineConfig, DeviceConfig deviceConfig) :
        base(parentView, lineConfig, deviceConfig)
    {
        CanShowProperties = true;
        var dbFileName = LocalPersisterHelper.GetFilePath(AppDirs.ConfigDir, LineConfig.CommLineNum, DeviceConfig.DeviceNum);
        // The context is opened and initialised once, in the constructor, so CreateView and
        // GetCnlPrototypes both work against this one instance.
        db = new DataSourceContext(dbFileName).Init();
    }

    public override bool ShowProperties()
    {
        var docFileName = LocalPersisterHelper.GetFileName(LineConfig.CommLineNum, DeviceConfig.DeviceNum);
        var dockManager = IOCHelper.Container.Resolve<IDockManager>();
        dockManager.SwitchOrActiveWPF<Views.LocalDataGridView>(docFileName, CreateView, DeviceConfig.Name);
        return true;
    }

    private Views.LocalDataGridView CreateView()
    {
        var userControl = new Views.LocalDataGridView();
        // Every grid view created here gets a new view model, but all of them share the same db
        // instance.
        var viewModel = new ViewModels.LocalDataViewModel(db);
        userControl.DataContext = viewModel;
        // Loaded once, here: the dock's tabs raise Loaded again on every switch, and a reload then
        // would drop the page's unsaved edits.
        viewModel.LoadDataCommand.Execute(null);
        return userControl;
    }

    public override ICollection<CnlPrototype> GetCnlPrototypes()
    {
        // Task.Run moves the async query onto the thread pool, and .Result blocks the caller until
        // the records arrive; a failed query surfaces from .Result as an AggregateException.
        return LocalPersisterHelper.GetCnlPrototypes(Task.Run(async () =>
        {
            return await db.SelectAllAsync(null);
        }).Result);
    }
}
