using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using QualeNia.AutoRegister;
using QualeNia.AutoRegister.Attributes;
using QualeNia.Interfaces;
using QualeNia.Providers;
using Scada.Admin.App;
using Scada.Admin.Messages;
using Scada.Admin.Project;
using SelroTor.ViewModels.Messages.ProjectMessages;

namespace SelroTor.Core;

/// <summary>
/// Opens and closes the project through the admin program, closing the project's documents first.
/// </summary>
[RegisterAsService(Lifetime.Singleton, typeof(IProjectCore))]
public class ProjectCore : ObservableObject, IProjectCore
{
    private readonly AppData appData;
    private readonly IDockManager dockManager;
    private readonly IMessenger messenger;
    private readonly IStatusProvider statusProvider;

    public ProjectCore(AppData appData, IDockManager dockManager, IMessenger messenger, IStatusProvider statusProvider)
    {
        this.appData = appData;
        this.dockManager = dockManager;
        this.messenger = messenger;
        this.statusProvider = statusProvider;
        appData.ProjectChanged += (_, _) => OnProjectChanged();
        // A table the admin program saved, such as the channels it created for a device, reaches the open editors.
        appData.EventAggregator.DataTableSaved += (_, tableName) =>
            messenger.Send(new DataTableSavedMessage { Name = tableName, FileName = CurrentProject?.ConfigDatabaseFile });
        statusProvider.Title = CurrentProject?.Name ?? "";
    }

    public bool HasOpenedProject => CurrentProject != null;

    public ScadaProject CurrentProject => appData.CurrentProject;

    /// <summary>
    /// Nothing is opened when the open project stays open.
    /// </summary>
    public void OpenProject(string fileName)
    {
        CloseProject(out bool cancel);
        if (cancel)
            return;
        appData.OpenProject(fileName);
        messenger.Send(new ProjectOnCreatedMessage(appData.CurrentProject));
    }

    public void CloseProject(out bool cancel)
    {
        cancel = false;
        if (!HasOpenedProject)
            return;
        dockManager.CloseAllViews(out cancel);
        if (cancel)
            return;
        appData.CloseProject();
        messenger.Send(new ProjectOnClosedMessage());
    }

    private void OnProjectChanged()
    {
        statusProvider.Title = CurrentProject?.Name ?? "";
        OnPropertyChanged(nameof(CurrentProject));
        OnPropertyChanged(nameof(HasOpenedProject));
    }
}
