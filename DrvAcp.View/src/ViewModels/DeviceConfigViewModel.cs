/*
 * Builds a tree with two roots, subscriptions and commands, from the configuration
 * AcpConfigService loads, where each node's Tag is the object being edited. Selecting a node shows
 * the Ctrl view for its type, with the Tag as its DataContext. The add and delete commands change
 * only the tree, and saving reads the tree back into subscriptions and commands, so the tree is
 * what gets saved. Initialize must run before any command, and CloseWin drops that state.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using acp_idl.PlcAccess;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Scada.Comm.Drivers.DrvAcp.Common;
using Scada.Comm.Drivers.DrvAcp.View.Messages;
using Scada.Comm.Drivers.DrvAcp.View.Models;
using Scada.Comm.Drivers.DrvAcp.View.Services;
using Scada.Comm.Drivers.DrvAcp.View.Views;
using Scada.Comm.Drivers.DrvAcp.View.Views.UserControls;
using ScadaMapping;
using SelroTor.ViewModels;
using static sinsegye.acpsharp.acp.native.ACPNativeMethods;

namespace Scada.Comm.Drivers.DrvAcp.View.ViewModels
{
    /// <summary>
    /// The device editor: the line's connection options, and the device's subscriptions with their
    /// read items and its write commands as a tree whose selected node is edited in a Ctrl view.
    /// Saving writes the line and device files the driver reads.
    /// </summary>
    public partial class DeviceConfigViewModel : ViewModelBase
    {
        /// <summary>
        /// Made by Initialize for the line and device numbers that name the files; null after
        /// CloseWin.
        /// </summary>
        private AcpConfigService configService;
        /// <summary>
        /// Each view is made once per Initialize and shared by all nodes of its type; selecting a
        /// node only changes its DataContext.
        /// </summary>
        private CtrlSubscriptionView subscriptionView;
        private CtrlItemView itemView;
        private CtrlCommandView commandView;
        private CtrlEmptyItemView emptyItemView;
        /// <summary>
        /// The two roots; their children are the subscription and command nodes, and a subscription
        /// node's children are its variables.
        /// </summary>
        private TreeNodeModel subscriptionsNode;
        private TreeNodeModel commandsNode;
        /// <summary>
        /// The next node id, reset by Initialize and taken by each new node.
        /// </summary>
        private int nodeId;

        public DeviceConfigViewModel()
        {
            LoadResourceDictionary("DrvAcp.View.DeviceConfig");
        }

        /// <summary>
        /// The data types of a variable: the element types and STRUCT; IsArray makes an array of
        /// the element type.
        /// </summary>
        public static List<string> DataTypeItems { get; } = KnownTypes.Types.Keys.Where(k => !k.StartsWith("ARRAY_")).ToList();

        public static ConnectionType[] ConnectionTypes { get; } = Enum.GetValues<ConnectionType>();

        [ObservableProperty] private string _Title;
        /// <summary>
        /// A view-model copy of the line's options; edits stay here until SaveConfig maps them
        /// back.
        /// </summary>
        [ObservableProperty] private ACPConnectionOptionsVm _ConnectionOptions;
        [ObservableProperty] private ObservableCollection<TreeNodeModel> _DeviceNodes = new();

        /// <summary>
        /// The control editing the selected node.
        /// </summary>
        [ObservableProperty] private UserControl _CurrentContent;

        /// <summary>
        /// NotifyCanExecuteChangedFor makes both buttons check again whether they are enabled each
        /// time the selection changes.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(BtnAddItemCommand))]
        [NotifyCanExecuteChangedFor(nameof(BtnDeleteNodeCommand))]
        private TreeNodeModel _CurrentTreeNode;

        /// <summary>
        /// Loads the line's and the device's configuration files from the communicator's config
        /// directory; missing files give an empty configuration.
        /// </summary>
        public void Initialize(AppDirs appDirs, int lineNum, int deviceNum)
        {
            configService = new AcpConfigService(appDirs, lineNum, deviceNum);
            Title = string.Format(this["Title"], deviceNum);
            // With no stored line options the editor starts from the defaults of a new
            // ACPConnectionOptions.
            ConnectionOptions = AutoMapperService.GetMapper()
                .Map<ACPConnectionOptionsVm>(configService.GetLineOptions() ?? new ACPConnectionOptions());
            subscriptionView = new CtrlSubscriptionView();
            itemView = new CtrlItemView();
            commandView = new CtrlCommandView();
            emptyItemView = new CtrlEmptyItemView();
            nodeId = 0;

            var (readItemGroup, writeItemGroup) = configService.GetDeviceConfigBn();
            // The roots have no parent and no tag, so they cannot be deleted and selecting one
            // shows the empty view.
            subscriptionsNode = AddNode(null, NodeType.DeviceSubscribeParentNode, null, () => this["Subscriptions"]);
            commandsNode = AddNode(null, NodeType.DeviceCommandParentNode, null, () => this["Commands"]);

            foreach (var subscription in readItemGroup)
            {
                TreeNodeModel subscriptionNode = AddSubscriptionNode(subscription);
                foreach (var item in subscription.Items)
                    AddItemNode(subscriptionNode, item);
            }

            foreach (var writeItem in writeItemGroup)
                AddCommandNode(writeItem);

            // The tree is set only once it is fully built.
            DeviceNodes = new ObservableCollection<TreeNodeModel> { subscriptionsNode, commandsNode };
            CurrentTreeNode = null;
            CurrentContent = emptyItemView;
        }

        private TreeNodeModel AddNode(TreeNodeModel parent, NodeType nodeType, ObservableObject tag, Func<string> getName)
        {
            // The id is post-incremented, so the first root gets 0 and the second gets 1.
            var node = new TreeNodeModel(nodeId++) { Name = getName(), NodeType = nodeType, Tag = tag, Parent = parent, IsExpanded = true };
            node.NodeSelected += Node_NodeSelected;
            // The tree shows the display name being edited.
            if (tag != null)
                tag.PropertyChanged += (_, e) => { if (e.PropertyName == "DisplayName") node.Name = getName(); };
            // A root has no parent; Initialize puts it in DeviceNodes itself.
            parent?.ChildrenNodes.Add(node);
            return node;
        }

        /// <summary>
        /// An empty display name shows as the new-subscription text.
        /// </summary>
        private TreeNodeModel AddSubscriptionNode(SubscriptionConfigVm subscription) =>
            AddNode(subscriptionsNode, NodeType.SubscribeNode, subscription,
                () => string.IsNullOrEmpty(subscription.DisplayName) ? this["NewSubscription"] : subscription.DisplayName);

        private TreeNodeModel AddItemNode(TreeNodeModel subscriptionNode, ReadItem item) =>
            AddNode(subscriptionNode, NodeType.ItemNode, item, () => item.DisplayName);

        private TreeNodeModel AddCommandNode(WriteItem writeItem) =>
            AddNode(commandsNode, NodeType.CommandNode, writeItem, () => writeItem.DisplayName);

        private void Node_NodeSelected(object sender, NodeEventArgs e)
        {
            CurrentTreeNode = e.Node;
            // Parent nodes and any other type fall through to the empty view.
            UserControl view = e.Node.NodeType switch
            {
                NodeType.SubscribeNode => subscriptionView,
                NodeType.ItemNode => itemView,
                NodeType.CommandNode => commandView,
                _ => emptyItemView
            };
            view.DataContext = e.Node.Tag;
            CurrentContent = view;
        }

        /// <summary>
        /// Flattens the variables of all subscriptions, so new variable Ids are unique across the
        /// whole device, not per subscription.
        /// </summary>
        private IEnumerable<ReadItem> ReadItems =>
            subscriptionsNode.ChildrenNodes.SelectMany(node => node.ChildrenNodes).Select(node => (ReadItem)node.Tag);

        private IEnumerable<WriteItem> WriteItems => commandsNode.ChildrenNodes.Select(node => (WriteItem)node.Tag);

        [RelayCommand]
        private void BtnAddSubscription()
        {
            // DefaultIfEmpty gives 0 when there are no subscriptions, so the first gets Id 1; with
            // Ids 1 and 4 the next is 5.
            var subscription = new SubscriptionConfigVm
            {
                Id = subscriptionsNode.ChildrenNodes.Select(node => ((SubscriptionConfigVm)node.Tag).Id).DefaultIfEmpty().Max() + 1,
                Active = true,
                DisplayName = this["NewSubscription"],
                Items = new ObservableCollection<ReadItem>()
            };
            AddSubscriptionNode(subscription).IsSelect = true;
        }

        /// <summary>
        /// Variables can be added only while a subscription or one of its variables is selected.
        /// </summary>
        private bool CanAddItem() => CurrentTreeNode?.NodeType is NodeType.SubscribeNode or NodeType.ItemNode;

        /// <summary>
        /// Adds a variable to the selected subscription, or to the subscription of the selected
        /// variable.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanAddItem))]
        private void BtnAddItem()
        {
            // For a selected variable, its parent node is its subscription.
            TreeNodeModel subscriptionNode = CurrentTreeNode.NodeType == NodeType.SubscribeNode ? CurrentTreeNode : CurrentTreeNode.Parent;
            var item = new ReadItem
            {
                Id = ReadItems.Select(x => x.Id).DefaultIfEmpty().Max() + 1,
                Active = true,
                DisplayName = this["NewItem"],
                DataType = DataTypeConstants.BOOL,
                QueryNodeType = VarQueryNodeType.Leaf,
                NodeTypeIndex = NodeType.ItemNode
            };
            AddItemNode(subscriptionNode, item).IsSelect = true;
        }

        [RelayCommand]
        private void BtnAddCommand()
        {
            // Id and CmdNum each take the largest value among the commands plus one; with CmdNums
            // 3 and 7 the new command gets 8.
            var writeItem = new WriteItem
            {
                Id = WriteItems.Select(x => x.Id).DefaultIfEmpty().Max() + 1,
                CmdNum = WriteItems.Select(x => x.CmdNum).DefaultIfEmpty().Max() + 1,
                DisplayName = this["NewCommand"],
                DataType = DataTypeConstants.BOOL,
                QueryNodeType = VarQueryNodeType.Leaf,
                NodeTypeIndex = NodeType.CommandNode
            };
            AddCommandNode(writeItem).IsSelect = true;
        }

        /// <summary>
        /// Roots have no parent, so only subscriptions, variables and commands can be deleted.
        /// </summary>
        private bool CanDeleteNode() => CurrentTreeNode?.Parent != null;

        /// <summary>
        /// Removes the selected subscription with its variables, variable or command.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanDeleteNode))]
        private void BtnDeleteNode()
        {
            // A subscription's variables are its child nodes, so they go with it, and since saving
            // reads the tree they are not saved.
            CurrentTreeNode.Parent.ChildrenNodes.Remove(CurrentTreeNode);
            CurrentTreeNode = null;
            CurrentContent = emptyItemView;
        }

        /// <summary>
        /// Opens the window that lists the variables of the PLC at a typed address.
        /// </summary>
        [RelayCommand]
        private void BtnTestConnection()
        {
            new AcpClientTestView().ShowDialog();
        }

        [RelayCommand]
        private void BtnSave()
        {
            // The window closes only after a successful save; on failure the error is shown and
            // the editor stays open.
            if (SaveConfig())
                WeakReferenceMessenger.Default.Send(new CloseDeviceConfigViewMessage(true));
        }

        [RelayCommand]
        private void BtnCancel()
        {
            WeakReferenceMessenger.Default.Send(new CloseDeviceConfigViewMessage(true));
        }

        /// <summary>
        /// Saves the connection options to the line file, then the tree's subscriptions, their
        /// variables and the commands to the device file.
        /// </summary>
        private bool SaveConfig()
        {
            // The line file is written first; when that fails, the device file is not written.
            if (!configService.SetLineOptions(AutoMapperService.GetMapper().Map<ACPConnectionOptions>(ConnectionOptions), out string errMsg))
            {
                MessageBox.Show(errMsg, this["Error"], MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            var subscriptions = subscriptionsNode.ChildrenNodes.Select(node =>
            {
                var subscription = (SubscriptionConfigVm)node.Tag;
                // Items are rebuilt from the child nodes, because adding and deleting change only
                // the tree and not the Items loaded by Initialize.
                subscription.Items = new ObservableCollection<ReadItem>(node.ChildrenNodes.Select(itemNode => (ReadItem)itemNode.Tag));
                return subscription;
            }).ToList();

            try
            {
                // Only InvalidOperationException is shown to the user; any other exception
                // propagates.
                configService.SaveDeviceConfigBn(subscriptions, WriteItems.ToList());
                return true;
            }
            catch (InvalidOperationException ex)
            {
                MessageBox.Show(ex.Message, this["Error"], MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Releases the closed window's tree and controls, so the next window starts afresh.
        /// </summary>
        public void CloseWin()
        {
            CurrentContent = null;
            CurrentTreeNode = null;
            // An empty collection, not null, keeps the tree bindable until the next Initialize.
            DeviceNodes = new ObservableCollection<TreeNodeModel>();
            configService = null;
        }
    }
}
