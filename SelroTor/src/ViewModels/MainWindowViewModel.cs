using CommunityToolkit.Mvvm.Messaging;
using DryIoc;
using QualeNia.AutoRegister;
using QualeNia.AutoRegister.Attributes;
using QualeNia.Interfaces;
using QualeNia.Messages.ToolMessages;
using QualeNia.Providers;
using Scada.Admin.App.Forms;
using Scada.CustomDataExt.Models;
using Scada.Forms;
using SelroTor.Core;
using SelroTor.Interfaces;
using SelroTor.ViewModels.SystemConfig;
using SelroTor.Views;
using SelroTor.Views.ApplicationOptionNode;
using SelroTor.Views.CommConfig;
using SelroTor.Views.SystemConfig;
using TreeNodeMouseClickEventArgs = System.Windows.Forms.TreeNodeMouseClickEventArgs;

namespace SelroTor.ViewModels;

/// <summary>
/// The main window: its menu, tool bar, status and dock. The project tree is the dock's tool pane;
/// double-clicking a view in it opens the view's scheme editor, and the menu's tools open the IDE's
/// screens as documents.
/// </summary>
[RegisterAsService(Lifetime.Singleton)]
public class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// The screens opened by the tool commands, by tool key.
    /// </summary>
    private static readonly Dictionary<string, Type> ToolViews = new()
    {
        ["ApplicationOptions"] = typeof(ApplicationOptionsView),
        ["AlarmConfig"] = typeof(AlarmManagementView),
        ["Users"] = typeof(UserControlGridView),
        ["Roles"] = typeof(RolesManagerView),
        ["StructTemplates"] = typeof(StructTemplateManagerView),
        ["DeviceData"] = typeof(DeviceDataView)
    };

    private const string MaterialListsTool = "MaterialLists";

    private readonly IContainer container;
    private readonly IEditorFactory editorFactory;

    public MainWindowViewModel(IContainer container, DockManager dock, IStatusProvider status, IDeployCore deployCore,
        FrmMain frmMain, IEditorFactory editorFactory, IMessenger messenger)
    {
        this.container = container;
        this.editorFactory = editorFactory;
        Dock = dock;
        Status = status;
        TopMenu = container.Resolve<TopMenuView>();
        ToolBar = container.Resolve<ToolBarView>();
        dock.AddTool<ProjectTreeView>(this["ProjectTree"]);
        deployCore.LoadDeploymentConfig();
        frmMain.ProjectTree.NodeMouseDoubleClick += ProjectTree_NodeMouseDoubleClick;
        AddRenameViewItem(frmMain.ProjectTree);
        messenger.Register<MainWindowViewModel, InvokeToolMessage>(this, (recipient, message) => recipient.OpenTool(message.Tool));
    }

    public DockManager Dock { get; }

    public IStatusProvider Status { get; }

    public TopMenuView TopMenu { get; }

    public ToolBarView ToolBar { get; }

    /// <summary>
    /// A view of the project opens in its scheme editor, created by the editor factory.
    /// </summary>
    private void ProjectTree_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
    {
        if ((e.Node.Tag as TreeNodeTag)?.RelatedObject is ViewMeta meta && !string.IsNullOrEmpty(meta.FileName))
            Dock.SwitchOrActiveWinform(meta.Id.ToString(), () => editorFactory.CreateEditor(meta), meta.Name);
    }

    /// <summary>
    /// The project tree's menu renames a view: the name is asked in the view name dialog, written to the
    /// view tree, and sent to the view's open editor.
    /// </summary>
    private void AddRenameViewItem(System.Windows.Forms.TreeView projectTree)
    {
        var menu = projectTree.ContextMenuStrip;
        var renameItem = menu.Items.Add(this["RenameView"], null, (_, _) => RenameView(projectTree.SelectedNode));
        menu.Opening += (_, e) =>
        {
            renameItem.Available = (projectTree.SelectedNode?.Tag as TreeNodeTag)?.RelatedObject is ViewMeta;
            e.Cancel &= !renameItem.Available;
        };
    }

    private void RenameView(System.Windows.Forms.TreeNode node)
    {
        if ((node?.Tag as TreeNodeTag)?.RelatedObject is not ViewMeta meta)
            return;

        var views = container.Resolve<IProjectCore>().CurrentProject.Views;
        var viewModel = new ScadaAdminPresentation.ViewModels.View.ViewConfigViewModel(meta.Name, meta.Name, views.ViewDir);
        var window = new System.Windows.Window
        {
            Content = new ScadaAdminPresentation.Views.View.ViewConfigView { DataContext = viewModel },
            Title = viewModel.Title,
            SizeToContent = System.Windows.SizeToContent.WidthAndHeight,
            Owner = System.Windows.Application.Current?.MainWindow
        };
        viewModel.CloseEvent += (_, _) => window.Close();
        window.ShowDialog();

        if (!viewModel.Result || !viewModel.HasChanged)
            return;

        var metas = views.Load();
        metas.First(v => v.Id == meta.Id).Name = viewModel.Name;
        views.Save(metas);
        meta.Name = viewModel.Name;
        node.Text = viewModel.Name;
        container.Resolve<IMessenger>().Send(new SelroTor.ViewModels.Messages.DocumentMessage.Views.ViewSettingChangedMessage(meta));
    }

    private void OpenTool(string tool)
    {
        if (ToolViews.TryGetValue(tool, out Type viewType))
        {
            Dock.SwitchOrActiveWPF(tool, viewType, this[tool]);
        }
        else if (tool == MaterialListsTool)
        {
            // The material list manager carries no view registration; its view model is set here.
            Dock.SwitchOrActiveWPF(tool, () => new MaterialListManagerView { DataContext = container.Resolve<MaterialListManagerViewModel>() }, this[tool]);
        }
    }
}
