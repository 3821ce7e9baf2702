/*
 * Backs the OPC UA device configuration window. It loads the line and device configuration files
 * and shows a browsable tree of a connected OPC UA server beside a device tree of subscriptions,
 * object subscriptions and commands. On save it writes the device tree back to the files.
 * Initialize must run first: it loads language packs and icons, builds the two fixed device roots,
 * then fills the tree from the device file and appends the command root. Server nodes are browsed
 * lazily through a placeholder child named NULL, and nodes picked there are cloned into the device
 * tree with view models built from live reads of the session. CloseWin disconnects and detaches
 * the tree event handlers so the same instance can be initialized again.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Opc.Ua;
using Opc.Ua.Client;
using Scada.Comm.Config;
using Scada.Comm.Drivers.DrvOpcUa.Config;
using Scada.Comm.Drivers.DrvOpcUa.Utils;
using Scada.Comm.Drivers.DrvOpcUa.View.Messages;
using Scada.Comm.Drivers.DrvOpcUa.View.Models;
using Scada.Comm.Drivers.DrvOpcUa.View.Views;
using Scada.Comm.Drivers.DrvOpcUa.View.Views.UserControls;
using Scada.Config;
using Scada.Log;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WinFormsMessageBox = System.Windows.Forms.MessageBox;
using AutoMapper;
using System.IO;
using DryIoc;
using SelroTor.ViewModels;
using QualeNia.Language;


namespace Scada.Comm.Drivers.DrvOpcUa.View.ViewModels
{
    /// <summary>
    /// 属性ViewModel 
    /// </summary>
    public partial class DeviceConfigViewModel : ViewModelBase
    {
        #region 工具字段
        /// <summary>
        /// 映射器实例，用于进行对象间的映射转换
        /// </summary>
        private readonly IMapper _mapper;
        /// <summary>
        /// 命令视图组件，用于展示命令相关的内容
        /// </summary>
        private CtrlCommandView _commandView;
        /// <summary>
        /// 空项视图组件，用于展示空项的相关内容
        /// </summary>
        private CtrlEmptyItemView _emptyItemView;
        /// <summary>
        /// 通用项视图组件，用于展示常规项的相关内容
        /// </summary>
        private CtrlItemView _ItemView;
        /// <summary>
        /// 订阅视图组件，用于展示订阅相关的内容
        /// </summary>
        private CtrlSubscriptionView _subscriptionView;
        /// <summary>
        /// 当前树节点，用于跟踪和操作当前选中的树节点
        /// </summary>
        private TreeNodeModel CurrentTreeNode { get; set; }
        /// <summary>
        /// 透明颜色实例，通常用于设置界面元素的背景颜色为透明
        /// </summary>
        private SolidColorBrush TransparentColor;
        /// <summary>
        /// 搜索颜色实例，通常用于搜索
        /// </summary>
        private SolidColorBrush SearchColor;
        /// <summary>
        /// 项目的关联的原始设备配置
        /// </summary>
        public DeviceConfig OriginDeviceConfig { get; set; }
        /// <summary>
        /// 图片字典，用于存储与图片文件路径关联的ImageSource对象
        /// </summary>
        private Dictionary<string, ImageSource> ImagesDic = new Dictionary<string, ImageSource>();
        /// <summary>
        /// 是否有设备配置修改
        /// </summary>
        private bool Modified => LineConfigModified || DeviceConfigModified;
        /// <summary>
        /// 服务器树节点的唯一索引号
        /// </summary>
        private int _ServerNodeId = -1;
        /// <summary>
        /// 设备树节点的唯一索引号
        /// </summary>
        private int _DeviceNodeId = -1;
        /// <summary>
        /// 测试切换配置控件的计数器
        /// </summary>
        private int Index = 0;
        #endregion

        #region 通讯配置属性
        /// <summary>
        /// 应用程序的目录结构对象
        /// </summary>
        public AppDirs appDirs;
        /// <summary>
        /// 通讯线路的配置编号
        /// </summary>
        public int lineNum;
        /// <summary>
        /// 通讯线路的关联设备配置编号
        /// </summary>
        public int deviceNum;
        /// <summary>
        /// OPC物理层线路配置
        /// </summary>
        private OpcLineConfig lineConfig;
        /// <summary>
        /// OPCUA协议设备通道配置
        /// </summary>
        private OpcDeviceConfig deviceConfig;
        /// <summary>
        /// 线路配置文件名
        /// </summary>
        private string lineConfigFileName;
        /// <summary>
        /// 设备配置文件名
        /// </summary>
        private string deviceConfigFileName;
        /// <summary>
        /// OPC服务端连接对象
        /// </summary>
        private ISession opcSession;
        #endregion

        #region 页面属性
        /// <summary>
        /// 页面的显示标题
        /// </summary>
        [ObservableProperty]
        private string _Title;
        /// <summary>
        /// 服务端连接地址
        /// </summary>
        [ObservableProperty]
        private String _ServerUrl;
        /// <summary>
        /// 服务端树搜索框
        /// </summary>
        [ObservableProperty]
        private String _SearchTextServer;
        /// <summary>
        /// 设备树搜索框
        /// </summary>
        [ObservableProperty]
        private String _SearchTextDevice;
        /// <summary>
        /// OPCUA组态搜索水印
        /// </summary>
        [ObservableProperty]
        private String _SearchWaterText;
        /// <summary>
        /// OPCUA组态连接页面的配置信息控件
        /// </summary>
        [ObservableProperty]
        private UserControl _CurrentContent;
        /// <summary>
        /// 连接按钮状态
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(BtnConnectServerCommand))]
        private bool _ConnectEn;
        /// <summary>
        /// 断开连接按钮状态
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(BtnDisConnectServerCommand))]
        private bool _DisConnectEn;
        /// <summary>
        ///  添加节点按钮
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(BtnAddItemNodeCommand), nameof(BtnAddObjectNodeCommand))]
        private bool _AddNodeBn;
        /// <summary>
        ///  减少节点按钮
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(BtnDeleteItemNodeCommand))]
        private bool _RemoveNodeBn;
        /// <summary>
        /// 服务端树搜索
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(SearchOnServerCommand), nameof(CheckAllServerCommand))]
        private bool _ServerSearchEn;
        /// <summary>
        /// 设备树搜索
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(SearchOnDeviceCommand), nameof(CheckAllDeviceCommand))]
        private bool _DeviceSearchEn;
        /// <summary>
        /// 保存按钮
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(BtnSaveCommand))]
        private bool _SaveEn;
        /// <summary>
        /// 服务节点集合
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<TreeNodeModel> _ServerNodes;
        /// <summary>
        /// 设备节点集合
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<TreeNodeModel> _DeviceNodes;
        /// <summary>
        /// 服务端被选择的节点
        /// </summary>
        [ObservableProperty]
        private TreeNodeModel _SelectServerNode;
        /// <summary>
        /// 设备端被选择的节点
        /// </summary>
        [ObservableProperty]
        private TreeNodeModel _SelectDeviceNode;
        /// <summary>
        /// 服务端树的全选/全不选
        /// </summary>
        [ObservableProperty]
        private bool _ServerAllCheck;
        /// <summary>
        /// 设备端树的全选/全不选
        /// </summary>
        [ObservableProperty]
        private bool _DeviceAllCheck;
        #endregion

        #region 其他属性
        /// <summary>
        /// OPC线路配置保存状态
        /// </summary>
        private bool _lineConfigModified;
        /// <summary>
        /// OPCUA Device配置保存状态
        /// </summary>
        private bool _deviceConfigModified;
        #endregion

        #region Language
        /// <summary>
        /// 设备配置语言包
        /// </summary>
        public ILanguageDictionary LangDeviceConfig { get; set; }
        /// <summary>
        /// 编辑选项语言语言包
        /// </summary>
        public ILanguageDictionary LangEditingOptions { get; set; }
        #endregion

        /// <summary>
        /// 带参构造
        /// </summary>
        /// <param name="mapper"></param>
        public DeviceConfigViewModel(IMapper mapper)
        {
            // Both modified flags are written through their backing fields here, so SaveEn is not
            // recomputed and keeps its default of false until the first edit.
            _mapper = mapper;
            _lineConfigModified = false;
            _deviceConfigModified = false;
            lineConfig = new OpcLineConfig();
            deviceConfig = new OpcDeviceConfig();
            // The four editor controls are still null at this point, so this assigns null;
            // DeviceConfig_Load creates the controls and sets CurrentContent again. DeviceNodes
            // also stays null until Initialize builds it.
            CurrentContent = _emptyItemView;
            ServerNodes = new ObservableCollection<TreeNodeModel> { };
            ConnectEn = true;
            TransparentColor = new SolidColorBrush(Colors.Transparent);
            // The highlight brush is painted behind tree nodes whose name matches a search;
            // TransparentColor is applied to every visited node that does not match.
            SearchColor= new SolidColorBrush(Color.FromRgb(249,203,170));
        }

        #region TreeNode和Config的相关属性
        /// <summary>
        /// OPC服务端连接设备物理属性是否修改
        /// </summary>
        private bool LineConfigModified
        {
            get
            {
                return _lineConfigModified;
            }
            set
            {
                _lineConfigModified = value;
                // Every write recomputes SaveEn from both flags, so saving stays enabled while
                // either the line part or the device part still has unsaved changes. For example,
                // clearing only this flag after a successful line save leaves SaveEn true if the
                // device save failed.
                SaveEn = Modified;
            }
        }
        /// <summary>
        /// OPCUA通道属性是否修改
        /// </summary>
        private bool DeviceConfigModified
        {
            get
            {
                return _deviceConfigModified;
            }
            set
            {
                _deviceConfigModified = value;
                // As with LineConfigModified, SaveEn becomes the OR of both flags after each
                // write.
                SaveEn = Modified;
            }
        }
        /// <summary>
        /// 服务端树节点Id
        /// </summary>
        private int ServerNodeId
        {
            get
            {
                // Reading this property changes state: each get increments the counter first and
                // returns the new value. After the setter stores 0, the next reads yield 1, 2, 3,
                // so every node created from the server tree consumes one id.
                ++_ServerNodeId;
                return _ServerNodeId;
            }
            set
            {
                _ServerNodeId = value;
            }
        }
        /// <summary>
        /// 设备端树节点Id
        /// </summary>
        private int DeviceNodeId
        {
            get
            {
                // This is the same pre-increment counter for device tree nodes. Creation of device
                // nodes, TxtTagNum assignment and the renumbering in SetTreeNodesIdAndNodePath all
                // draw from it, so ids depend on how many reads happened since the last reset to
                // 0.
                ++_DeviceNodeId;
                return _DeviceNodeId;
            }
            set
            {
                _DeviceNodeId = value;
            }
        }
        #endregion

        #region 通讯配置命令

        /// <summary>
        /// Copies the typed URL into the line config and marks it modified. Connect is re-enabled
        /// even while a session is open; BtnConnectServerAsync handles that by closing the existing
        /// session first.
        /// </summary>
        [RelayCommand]
        private void ServerUrlChanged()
        {
            lineConfig.ConnectionOptions.ServerUrl = ServerUrl;
            ConnectEn = true;
            LineConfigModified = true;

        }

        [RelayCommand]
        private void BtnOpenSecurityOptions()
        {
            // The dialog works on a freshly mapped copy of the connection options, so cancelling
            // it leaves lineConfig unchanged.
            SecurityOptionsViewModel securityOptionsVm = ViewModelLocatorCustom.SecurityOptionsVm;
            securityOptionsVm.IsSave = false;
            // The dialog's save clears OpcConnectionVm, so the edited options are read from this object.
            OpcConnectionOptionsVm opcConnectionVm = ConfigToViewModelOpcConnect(lineConfig.ConnectionOptions);
            securityOptionsVm.OpcConnectionVm = opcConnectionVm;
            securityOptionsVm.SetSecurityOptions(opcConnectionVm);
            new SecurityOptionsView().ShowDialog();
            // Options are copied back only when the dialog was closed with save and something
            // changed. The current ServerUrl is written as well, so the stored options match the
            // text box.
            if (securityOptionsVm.IsSave && securityOptionsVm.IsModified)
            {
                lineConfig.ConnectionOptions.ServerUrl = ServerUrl;
                lineConfig.ConnectionOptions.SecurityMode = opcConnectionVm.SecurityMode;
                lineConfig.ConnectionOptions.SecurityPolicy = opcConnectionVm.SecurityPolicy;
                lineConfig.ConnectionOptions.AuthenticationMode = opcConnectionVm.AuthenticationMode;
                lineConfig.ConnectionOptions.Username = opcConnectionVm.Username;
                lineConfig.ConnectionOptions.Password = opcConnectionVm.Password;
                LineConfigModified = true;
            }
        }

        /// <summary>
        /// The toolkit names the generated command BtnConnectServerCommand by dropping the Async
        /// suffix; that is the name NotifyCanExecuteChangedFor refers to, and ConnectEn decides
        /// whether it can run.
        /// </summary>
        [RelayCommand(CanExecute = nameof(ConnectEn))]
        private async Task BtnConnectServerAsync()
        {
            lineConfig.ConnectionOptions.ServerUrl = ServerUrl;
            // An empty or whitespace URL stops here with a message, and no session is attempted.
            if (string.IsNullOrWhiteSpace(lineConfig.ConnectionOptions.ServerUrl))
            {
                XvisualControls.Helper.DialogHelperControl.ShowInfo(DriverPhrases.ServerUrlRequired, LangEditingOptions["Message"], LangEditingOptions["btnOK"]);
                return;
            }

            // An edited URL enables connect while a session is open; that session and its tree go first.
            if (opcSession != null)
            {
                DisconnectFromOpcServer();
            }
            // The server tree is filled from the Objects folder only after a successful connect. A
            // failed connect has already shown its error and left opcSession null.
            if (await ConnectToOpcServer())
            {
                BrowseServerNode(null);
            }
        }

        [RelayCommand(CanExecute = nameof(DisConnectEn))]
        private void BtnDisConnectServer()
        {
            // Closing the session also empties the server tree and resets both button groups.
            DisconnectFromOpcServer();
        }

        /// <summary>
        /// 断开OPC服务端连接
        /// </summary>
        private void DisconnectFromOpcServer()
        {
            try
            {
                if (opcSession != null)
                {
                    // Close errors are caught below and shown in a dialog instead of being thrown
                    // to the command.
                    opcSession.Close();
                    opcSession = null;
                }
            }
            catch (Exception ex)
            {
                XvisualControls.Helper.DialogHelperControl.ShowInfo(ScadaUtils.BuildErrorMessage(ex, DriverPhrases.DisconnectServerError), LangEditingOptions["Message"], LangEditingOptions["btnOK"]);
            }
            finally
            {
                //清空树
                ClearTreeNodes(ServerNodes, true);
                // The finally block runs even when Close fails, so the server tree's handlers are
                // detached and its nodes cleared in every case. Handlers are detached before Clear
                // so removed nodes no longer call back into this view model.
                ServerNodes.Clear();
                // Buttons are recomputed from the now empty server tree and the current session
                // state.
                SetServerButtonsEnabled();
                SetDeviceButtonsEnabled();
            }
        }
        /// <summary>
        /// 测试切换页面内配置控件
        /// </summary>
        [RelayCommand]
        private void BtnTestSwitchConnect()
        {
            // Cycles the content through the four editor controls on each call. Index 0 shows the
            // command view, 1 the empty view, 2 the item view and 3 the subscription view; 4
            // starts over with the command view.
            if (Index % 4 == 0)
            {
                CurrentContent = _commandView;
            }
            else if (Index % 4 == 1)
            {
                CurrentContent = _emptyItemView;
            }
            else if (Index % 4 == 2)
            {
                CurrentContent = _ItemView;
            }
            else if (Index % 4 == 3)
            {
                CurrentContent = _subscriptionView;
            }
            Index++;
        }
        /// <summary>
        /// 保存配置
        /// </summary>
        /// <returns></returns>
        private async Task<bool> SaveConfig()
        {
            // The line and device parts are saved independently. A part that fails keeps its
            // modified flag, so SaveEn stays true and the user can retry; a part that saves clears
            // its flag.
            bool allSaved = true;
            if (LineConfigModified)
            {
                if (lineConfig.Save(lineConfigFileName, out string errMsg))
                {
                    LineConfigModified = false;
                }
                else
                {
                    allSaved = false;
                    XvisualControls.Helper.DialogHelperControl.ShowInfo(errMsg, LangEditingOptions["Message"], LangEditingOptions["btnOK"]);
                }
            }
            if (DeviceConfigModified)
            {
                // The device config lists are rebuilt from the current tree right before writing,
                // so edits made in the tree and its editors reach the file.
                UpdateDeviceConfig();
                if (deviceConfig.Save(deviceConfigFileName, out string errMsg))
                {
                    DeviceConfigModified = false;
                }
                else
                {
                    allSaved = false;
                    XvisualControls.Helper.DialogHelperControl.ShowInfo(errMsg, LangEditingOptions["Message"], LangEditingOptions["btnOK"]);
                }
            }
            // The success message appears only when no part failed.
            if (allSaved)
            {
                XvisualControls.Helper.DialogHelperControl.ShowInfo(LangDeviceConfig["SaveSuccessfully"], LangEditingOptions["Message"], LangEditingOptions["btnOK"]);
            }
            return allSaved;
        }
        /// <summary>
        /// 更新Device配置属性
        /// </summary>
        /// <returns></returns>
        private bool UpdateDeviceConfig()
        {
            bool Flag = false;
            // Clears the subscription, command and object subscription lists and refills them from
            // the top-level device roots by NodeType. Children of the subscription root become
            // Subscriptions, children of the object root become ObjectSubscriptions, and all
            // descendants of the command root are flattened into Commands.
            deviceConfig.Subscriptions.Clear();
            deviceConfig.Commands.Clear();
            deviceConfig.ObjectSubscriptions.Clear();
            foreach (var deviceNodeItem in DeviceNodes)
            {
                if (deviceNodeItem.NodeType == NodeType.DeviceSubscribeParentNode)
                {
                    foreach (var subscribeNode in deviceNodeItem.ChildrenNodes)
                    {
                        deviceConfig.Subscriptions.Add(GetSubscriptionFromTreeNode(subscribeNode));
                    }
                }
                else if (deviceNodeItem.NodeType == NodeType.ObjectFileParentNode)
                {
                    foreach (var objectFileNode in deviceNodeItem.ChildrenNodes)
                    {
                        deviceConfig.ObjectSubscriptions.Add(GetSubscriptionFromTreeNode(objectFileNode));
                    }
                }
                else if (deviceNodeItem.NodeType == NodeType.DeviceCommandParentNode)
                {
                    deviceConfig.Commands.AddRange(GetCommandConfigs(deviceNodeItem.ChildrenNodes).ToList());
                }
            }

            return Flag;
        }

        /// <summary>
        /// 根据线路属性创建一个OPC的连接体，用于连接OPC服务器端
        /// </summary>
        /// <returns></returns>
        private async Task<bool> ConnectToOpcServer()
        {
            try
            {
                // Builds a client helper from the current connection options and the application
                // directories. On success its session is kept as opcSession, which later browsing
                // and value reads use.
                OpcClientHelperView helper = new OpcClientHelperView(lineConfig.ConnectionOptions, LogStub.Instance, appDirs)
                {
                    AutoAccept = true
                };

                await helper.ConnectAsync();
                opcSession = helper.OpcSession;
                return true;
            }
            catch (Exception ex)
            {
                // Any connect failure is shown in a dialog and turned into a false result, with
                // the session reset to null.
                XvisualControls.Helper.DialogHelperControl.ShowInfo(ScadaUtils.BuildErrorMessage(ex, DriverPhrases.ConnectServerError), LangEditingOptions["Message"], LangEditingOptions["btnOK"]);
                opcSession = null;
                return false;
            }
            finally
            {
                // Runs on success and failure alike, so the connect, disconnect and server search
                // buttons always match whether opcSession is set.
                SetServerButtonsEnabled();
            }
        }
        /// <summary>
        /// 完成OPC服务端连接后，将其子目录的节点显示在UI树上
        /// </summary>
        /// <param name="treeNode"></param>
        private void BrowseServerNode(TreeNodeModel treeNode)
        {
            try
            {
                // With a null node, the browse starts at the Objects folder and the results become
                // top-level server nodes. With a node carrying a ServerNodeTag, it browses that
                // node's NodeId only while the tag is not yet filled. A node without a
                // ServerNodeTag leaves nodeId null, so nothing is browsed.
                bool TreeNodeEmptyChildrenTag = false;
                // IsFilled here only records that a parent node was given. Below, it decides
                // whether results go under that parent or into ServerNodes.
                bool IsFilled = false;
                ServerNodeTag serverNodeTag = null;
                NodeId nodeId = null;
                if (treeNode == null)
                {
                    TreeNodeEmptyChildrenTag = true;
                    serverNodeTag = null;
                    nodeId = ObjectIds.ObjectsFolder;
                }
                else
                {
                    if (treeNode.NodeTag is ServerNodeTag config)
                    {
                        TreeNodeEmptyChildrenTag = !config.IsFilled;
                        IsFilled = true;
                        serverNodeTag = config;
                        nodeId = config.NodeId;
                    }
                }
                if (TreeNodeEmptyChildrenTag && nodeId != null && opcSession != null)
                {
                    // Only forward hierarchical references to variables, objects and methods are
                    // followed.
                    Browser browser = new Browser(opcSession)
                    {
                        BrowseDirection = BrowseDirection.Forward,
                        NodeClassMask = (int)(NodeClass.Variable | NodeClass.Object | NodeClass.Method),
                        ReferenceTypeId = ReferenceTypeIds.HierarchicalReferences
                    };

                    ReferenceDescriptionCollection referenceDescriptions = browser.Browse(nodeId);
                    bool? GetCheckFlag = false;
                    if (treeNode != null)
                    {
                        // The parent's placeholder children are removed before the real children
                        // are added. A fully checked parent (IsChecked true) passes its check to
                        // each new child; an unchecked or partly checked (null) parent gives
                        // false.
                        treeNode.ChildrenNodes.Clear();
                        GetCheckFlag = treeNode.IsChecked;
                    }
                    foreach (var nodeDescription in referenceDescriptions)
                    {
                        TreeNodeModel newTreeNode = new TreeNodeModel(ServerNodeId)
                        {
                            Name = nodeDescription.DisplayName.Text,
                            IconPath = GetImageSourceByNodeClass(nodeDescription.NodeClass),
                            Nodeclass = nodeDescription.NodeClass,
                            NodeTag = new ServerNodeTag(nodeDescription, opcSession.NamespaceUris),
                            Parent = treeNode,
                            IsChecked = (treeNode != null && GetCheckFlag == true) ? true : false
                        };
                        AddServerNodeEvent(newTreeNode);
                        // Every browsed node gets a placeholder child named NULL so the tree shows
                        // it as expandable. IsExpandedServerNode later finds that name and browses
                        // the node for real.
                        newTreeNode.ChildrenNodes.Add(GetServerNULLNameNode());
                        if (IsFilled)
                        {
                            // Children of an expanded node become ItemNode entries. Top-level
                            // results become ServerParentNode entries, which also call
                            // SetServerButtonsEnabled when their check state changes.
                            newTreeNode.NodeType = NodeType.ItemNode;
                            treeNode.ChildrenNodes.Add(newTreeNode);
                        }
                        else
                        {
                            newTreeNode.NodeType = NodeType.ServerParentNode;
                            newTreeNode.NodeChecked += IsCheckServerNodeEvent;
                            ServerNodes.Add(newTreeNode);
                        }
                    }

                    if (serverNodeTag != null)
                    {
                        // Marking the tag filled prevents a second browse of the same node on
                        // later expansions or searches.
                        serverNodeTag.IsFilled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Browse errors, including those from the server, are shown in a dialog and leave
                // the tree as far as it was built.
                XvisualControls.Helper.DialogHelperControl.ShowInfo(ScadaUtils.BuildErrorMessage(ex, DriverPhrases.BrowseServerError), LangEditingOptions["Message"], LangEditingOptions["btnOK"]);
            }

        }
        #endregion

        #region 结构树操作命令
        /// <summary>
        /// 树节点的一键添加
        /// </summary>
        [RelayCommand]
        private void BtnAddSubscriptionNode()
        {
            // Adds a new unnamed subscription. When the selection lies in the object part (its
            // root, an object file or an object node), it becomes an ObjectFileNode under
            // DeviceNodes[1]; otherwise it becomes a SubscribeNode under DeviceNodes[0]. Nothing
            // is added while DeviceNodes is empty.
            TreeNodeModel subscriptionNode = GetSubscribeNodeNoName();
            if (DeviceNodes.Count > 0)
            {
                if (SelectDeviceNode != null)
                {
                    if (SelectDeviceNode.NodeType == NodeType.ObjectFileParentNode || SelectDeviceNode.NodeType == NodeType.ObjectFileNode || SelectDeviceNode.NodeType == NodeType.ObjectNode)
                    {
                        subscriptionNode.NodeType = NodeType.ObjectFileNode;
                        DeviceNodes[1].ChildrenNodes.Add(subscriptionNode);
                    }
                    else
                    {
                        DeviceNodes[0].ChildrenNodes.Add(subscriptionNode);
                    }
                }
                else
                {
                    DeviceNodes[0].ChildrenNodes.Add(subscriptionNode);
                }
            }
        }

        /// <summary>
        /// 将服务端结构树添加到管理树上
        /// </summary>
        [RelayCommand(CanExecute = nameof(AddNodeBn))]
        private void BtnAddItemNode()
        {
            // Enabled by AddNodeBn, which is true while any top-level server node is checked or
            // partly checked.
            AddItemNodes();
        }
        /// <summary>
        /// 将服务端结构树添加到管理树上
        /// </summary>
        [RelayCommand(CanExecute = nameof(AddNodeBn))]
        private void BtnAddObjectNode()
        {
            // Same enablement as BtnAddItemNode, but the checked server nodes go to the object
            // subscription part instead.
            AddObjectNodes();
        }
        /// <summary>
        /// 删除设备树的节点
        /// </summary>
        [RelayCommand(CanExecute = nameof(RemoveNodeBn))]
        private void BtnDeleteItemNode()
        {
            // Each root is pruned of its checked descendants, working from the last root to the
            // first. The roots themselves always remain.
            for (int i = DeviceNodes.Count - 1; i >= 0; i--)
            {
                RemoveAllCheckChildNodes(DeviceNodes[i]);
            }
            for (int i = 0; i < DeviceNodes.Count; i++)
            {
                // The roots are then unchecked and the delete button recomputed. The device config
                // is marked modified whether or not anything was removed below the roots.
                DeviceNodes[i].IsChecked = false;
            }
            DeviceAllCheck = false;
            DeviceConfigModified = true;
            SetDeviceButtonsEnabled();
        }

        /// <summary>
        /// 遍历服务端树指定的子节点，符合条件的以高亮格式显示
        /// </summary>
        [RelayCommand(CanExecute = nameof(ServerSearchEn))]
        private void SearchOnServer()
        {
            // An empty search text returns at once and leaves the current highlighting unchanged.
            if (string.IsNullOrEmpty(SearchTextServer))
            {
                return;
            }
            if (ServerNodes.Count > 0)
            {
                foreach (var node in ServerNodes)
                {
                    // Each root is searched recursively; SearchServer expands and browses nodes as
                    // it descends.
                    SearchServer(node, SearchTextServer);
                }
            }
        }
        /// <summary>
        /// 遍历设备树指定的子节点，符合条件的以高亮格式显示
        /// </summary>
        [RelayCommand(CanExecute = nameof(DeviceSearchEn))]
        private void SearchOnDevice()
        {
            if (string.IsNullOrEmpty(SearchTextDevice))
            {
                return;
            }
            if (DeviceNodes.Count > 0)
            {
                foreach (var node in DeviceNodes)
                {
                    // Same as the server search, but over the device roots and without any server
                    // access.
                    SearchDevice(node, SearchTextDevice);
                }
            }
        }

        /// <summary>
        /// 双击将服务端树的节点作为设备通道
        /// </summary>
        [RelayCommand]
        private void ServerTreeMouseDoubleDown()
        {
            // Double-clicking a server node adds it under, or right after, the selected device
            // node.
            DoubleDownAddNode();
        }

        /// <summary>
        /// 选择服务端树节点，设置对应设备树的连接页面的页面控件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void SelectServerChangedEvent(object sender, NodeEventArgs args)
        {
            // Stores the clicked server node as the source used by double-click adding.
            SelectServerNode = sender as TreeNodeModel;
        }
        /// <summary>
        /// 选择设备树节点，设置对应设备树的连接页面的页面控件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void SelectDeviceNodeChangedEvent(object sender, NodeEventArgs args)
        {
            // Besides recording the selection, switches the right-hand editor to the one matching
            // this node's type.
            SelectDeviceNode = sender as TreeNodeModel;
            SetSelectItemConnect(SelectDeviceNode);
        }
        /// <summary>
        /// 服务端树节点展开事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void IsExpandedServerNodeEvent(object sender, NodeEventArgs args)
        {
            TreeNodeModel treeNodeModel = sender as TreeNodeModel;
            // Expansion of a server node may trigger a live browse of its children.
            IsExpandedServerNode(treeNodeModel);
        }
        /// <summary>
        /// 设备树节点展开事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void IsExpandedDeviceNodeEvent(object sender, NodeEventArgs args)
        {
            TreeNodeModel treeNodeModel = sender as TreeNodeModel;
            IsExpandedDeviceNode(treeNodeModel);
        }

        /// <summary>
        /// 服务端树节点选中状态改变时的回调方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void IsCheckServerNodeEvent(object sender, NodeEventArgs args)
        {
            // A check change on a top-level server node updates AddNodeBn.
            SetServerButtonsEnabled();
        }

        /// <summary>
        /// 设备树节点选中状态改变时的回调方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void IsCheckDeviceNodeEvent(object sender, NodeEventArgs args)
        {
            // A check change on a device node updates RemoveNodeBn and the device search state.
            SetDeviceButtonsEnabled();
        }
        /// <summary>
        /// 全选or不全选服务端树
        /// </summary>
        [RelayCommand(CanExecute = nameof(ServerSearchEn))]
        private void CheckAllServer()
        {
            foreach (var node in ServerNodes)
            {
                // Only the top-level server nodes are set from the check-all box.
                node.IsChecked = ServerAllCheck;
            }
        }
        /// <summary>
        /// 全选or不全选设备树
        /// </summary>
        [RelayCommand(CanExecute = nameof(DeviceSearchEn))]
        private void CheckAllDevice()
        {
            foreach (var node in DeviceNodes)
            {
                // Only the device roots are set from the check-all box.
                node.IsChecked = DeviceAllCheck;
            }
        }
        /// <summary>
        /// 保存配置
        /// </summary>
        /// <returns></returns>
        [RelayCommand(CanExecute = nameof(SaveEn))]
        private async Task BtnSave()
        {
            // Enabled by SaveEn, which stays true while either modified flag is set.
            await SaveConfig();
        }
        [RelayCommand]
        private void BtnCancel()
        {
            // CloseWin resets the view model before the message asking the view to close is sent.
            CloseWin();
            WeakReferenceMessenger.Default.Send(new CloseDeviceConfigViewMessage(true));
        }
        #endregion

        #region 配置页面进入前的方法
        /// <summary>
        /// Device配置页面的配置Init
        /// </summary>
        /// <param name="_appDirs"></param>
        /// <param name="_lineNum"></param>
        /// <param name="_deviceNum"></param>
        /// <param name="originDevice"></param>
        public void Initialize(AppDirs _appDirs, int _lineNum, int _deviceNum, DeviceConfig originDevice)
        {
            // Must run before the window is used. It resets both id counters to 0, so the next
            // reads yield 1, 2 and so on.
            appDirs = _appDirs;
            lineNum = _lineNum;
            deviceNum = _deviceNum;
            OriginDeviceConfig = originDevice;
            // Clearing both flags here disables saving until the user edits something.
            DeviceConfigModified = false;
            LineConfigModified = false;
            DeviceNodeId = 0;
            ServerNodeId = 0;
            ConnectEn = true;
            DeviceSearchEn = false;
            ServerSearchEn = false;
            // The order matters. The language packs supply the root names and the title, and the
            // icon dictionary supplies the tree icons. The two fixed roots must exist before
            // DeviceConfig_Load fills them and appends the command root as DeviceNodes[2].
            InitLang();
            InitImagesDic();
            InitDeviceNodes();
            DeviceConfig_Load();
        }
        /// <summary>
        /// 初始化UI上包含的图片组件
        /// </summary>
        private void InitImagesDic()
        {
            // The dictionary is cleared first because Add throws on a key that is already present,
            // which would happen on a second Initialize.
            ImagesDic.Clear();
            ImagesDic.Add("obj.png", LoadImageFromResource("pack://application:,,,/DrvOpcUa.View;component/Resources/obj.png"));
            ImagesDic.Add("variable.png", LoadImageFromResource("pack://application:,,,/DrvOpcUa.View;component/Resources/variable.png"));
            ImagesDic.Add("folder_closed.png", LoadImageFromResource("pack://application:,,,/DrvOpcUa.View;component/Resources/folder_closed.png"));
            ImagesDic.Add("folder_open.png", LoadImageFromResource("pack://application:,,,/DrvOpcUa.View;component/Resources/folder_open.png"));
            ImagesDic.Add("method.png", LoadImageFromResource("pack://application:,,,/DrvOpcUa.View;component/Resources/method.png"));
            ImagesDic.Add("cmd.png", LoadImageFromResource("pack://application:,,,/DrvOpcUa.View;component/Resources/cmd.png"));
        }
        /// <summary>
        /// 初始化所有语言包属性
        /// </summary>
        private void InitLang()
        {
            // Resolves the language manager from the DryIoc container; the title string formats
            // deviceNum into the localized window title.
            ILanguageManager Lang = IOCHelper.Container.Resolve<ILanguageManager>();
            LangDeviceConfig = Lang["Scada.Comm.Drivers.DrvOpcUa.View.Forms.FrmDeviceConfig"];
            LangEditingOptions = Lang["Scada.Comm.Drivers.DrvOpcUa.View.Forms.FrmEditingOptions"];
            Title = string.Format(LangDeviceConfig["this"], deviceNum);
        }
        /// <summary>
        /// 配置页面进入首先执行的方法
        /// </summary>
        private void DeviceConfig_Load()
        {
            // The four editor controls are created anew on each load, and the empty view is shown
            // until a device node is selected.
            _commandView = new CtrlCommandView();
            _emptyItemView = new CtrlEmptyItemView();
            _ItemView = new CtrlItemView();
            _subscriptionView = new CtrlSubscriptionView();
            CurrentContent = _emptyItemView;

            // Fresh config objects are loaded from files named by the line and device numbers
            // inside the application's config directory.
            lineConfig = new OpcLineConfig();
            deviceConfig = new OpcDeviceConfig();
            lineConfigFileName = Path.Combine(appDirs.ConfigDir, OpcLineConfig.GetFileName(lineNum));
            deviceConfigFileName = Path.Combine(appDirs.ConfigDir, OpcDeviceConfig.GetFileName(deviceNum));

            // A missing file is not an error, and the new config object keeps its defaults. A file
            // that fails to load shows its error message, and loading continues.
            if (File.Exists(lineConfigFileName)&& !lineConfig.Load(lineConfigFileName, out string errMsg))
            {
                XvisualControls.Helper.DialogHelperControl.ShowInfo(errMsg, LangEditingOptions["Message"], LangEditingOptions["btnOK"]);
            }
            if (File.Exists(deviceConfigFileName) && !deviceConfig.Load(deviceConfigFileName, out errMsg))
            {
                XvisualControls.Helper.DialogHelperControl.ShowInfo(errMsg, LangEditingOptions["Message"], LangEditingOptions["btnOK"]);
            }
            // The URL is settled before the tree is filled; filling the tree finishes by setting
            // the device buttons.
            SetServerUrl();
            FillDeviceTree();
        }
        /// <summary>
        /// 填充配置的设备树
        /// </summary>
        private void FillDeviceTree()
        {

            // Stays true only while every subscription has had its items added below it directly;
            // the items of any other subscription are nested by their node paths.
            bool IsPropertyNodeAllNotDef = true;

            // Subscription nodes are first gathered into one flat list, together with the item
            // nodes of subscriptions that have stored ids. Nesting is rebuilt afterwards from
            // NodePath values that refer to node ids.
            ObservableCollection<TreeNodeModel> subscriptionsNodes = new ObservableCollection<TreeNodeModel> { };
            foreach (var subscription in deviceConfig.Subscriptions)
            {
                TreeNodeModel subscriptionNode = CreateTreeNodeFromSubscription(subscription);
                subscriptionNode.Parent = DeviceNodes[0];
                subscriptionsNodes.Add(subscriptionNode);
                // A subscription whose items all have Id 0 and NodePath 0 has no stored hierarchy,
                // so its items go straight under it. A subscription with no items also counts as
                // such, since All is true for an empty list.
                bool isAllNotDef = subscription.Items.All(s => s.Id == 0 && s.NodePath == 0);
                IsPropertyNodeAllNotDef &= isAllNotDef;
                if (isAllNotDef)
                {
                    foreach (ItemConfig itemConfig in subscription.Items)
                    {
                        TreeNodeModel itemNode = CreateTreeNodeFromItemConfig(itemConfig);
                        itemNode.Parent = subscriptionNode;
                        GetDeviceNodeImageByNodeType(itemNode);
                        subscriptionNode.ChildrenNodes.Add(itemNode);
                    }
                    continue;
                }

                // Items with stored ids are placed in the flat list next to the subscription
                // nodes. They are later moved under whichever node's Id equals their NodePath.
                foreach (ItemConfig itemConfig in subscription.Items)
                {
                    TreeNodeModel itemNode = CreateTreeNodeFromItemConfig(itemConfig);
                    GetDeviceNodeImageByNodeType(itemNode);
                    subscriptionsNodes.Add(itemNode);
                }
            }
            if (subscriptionsNodes.Count > 0)
            {
                // Nesting runs only when some subscription carried ids. Each node left at the top
                // level then gets a folder icon based on whether it has children.
                if (!IsPropertyNodeAllNotDef)
                {
                    SetAllNodesToParentNodes(subscriptionsNodes);
                    foreach (var node in subscriptionsNodes)
                    {
                        SetFolderNodeImageByChild(node);
                    }
                }
                // The resulting nodes go under the subscription root.
                DeviceNodes[0].ChildrenNodes.AddRange(subscriptionsNodes);
            }

            // Object subscriptions go through the same steps under DeviceNodes[1].
            // IsPropertyNodeAllNotDef is not reset, so ids found among ordinary subscriptions also
            // turn on nesting here.
            ObservableCollection<TreeNodeModel> objectFilesNodes = new ObservableCollection<TreeNodeModel> { };
            foreach (var subscription in deviceConfig.ObjectSubscriptions)
            {
                TreeNodeModel objectFileNode = CreateTreeNodeFromSubscription(subscription);
                objectFileNode.NodeType = NodeType.ObjectFileNode;
                objectFileNode.Parent = DeviceNodes[1];
                objectFilesNodes.Add(objectFileNode);
                bool isAllNotDef = subscription.Items.All(s => s.Id == 0 && s.NodePath == 0);
                IsPropertyNodeAllNotDef &= isAllNotDef;
                if (isAllNotDef)
                {
                    foreach (ItemConfig itemConfig in subscription.Items)
                    {
                        TreeNodeModel itemNode = CreateTreeNodeFromItemConfig(itemConfig);
                        itemNode.NodeType = NodeType.ObjectNode;
                        itemNode.Parent = objectFileNode;
                        GetDeviceNodeImageByNodeType(itemNode);
                        objectFileNode.ChildrenNodes.Add(itemNode);
                    }
                    continue;
                }

                foreach (ItemConfig itemConfig in subscription.Items)
                {
                    // Object-class items are flagged as structs before their view models are
                    // created. That flag later keeps their children out of the exported item list.
                    if (itemConfig.Nodeclass == NodeClass.Object)
                    {
                        itemConfig.IsStruct = true;
                    }
                    TreeNodeModel itemNode = CreateTreeNodeFromItemConfig(itemConfig);
                    itemNode.NodeType = NodeType.ObjectNode;
                    GetDeviceNodeImageByNodeType(itemNode);
                    objectFilesNodes.Add(itemNode);
                }
            }
            if (objectFilesNodes.Count > 0)
            {
                if (!IsPropertyNodeAllNotDef)
                {
                    SetAllNodesToParentNodes(objectFilesNodes);
                    foreach (var node in objectFilesNodes)
                    {
                        SetFolderNodeImageByChild(node);
                    }
                }
                DeviceNodes[1].ChildrenNodes.AddRange(objectFilesNodes);
            }
            ObservableCollection<TreeNodeModel> commandNodes = new ObservableCollection<TreeNodeModel> { };
            // The command root is appended here as DeviceNodes[2], even when there are no
            // commands.
            AddDeviceCommandParentNodes();
            if (deviceConfig.Commands.Count > 0)
            {
                foreach (CommandConfig commandConfig in deviceConfig.Commands)
                {
                    TreeNodeModel commandNode = CreateTreeNodeFromCommandConfig(commandConfig);
                    commandNode.Parent = DeviceNodes[2];
                    GetDeviceNodeImageByNodeType(commandNode);
                    commandNodes.Add(commandNode);
                }

                // Commands are nested by NodePath only when no command has both Id 0 and NodePath
                // 0. A single such command leaves all commands flat under the root.
                bool IsAllNotDef = deviceConfig.Commands.Any(s => s.Id == 0 && s.NodePath == 0);
                if (!IsAllNotDef)
                {
                    SetAllNodesToParentNodes(commandNodes);
                }
                DeviceNodes[2].ChildrenNodes.AddRange(commandNodes);
            }
            // Every root then gets its icon, and the whole tree is renumbered depth first. Stored
            // ids are replaced by fresh counter values, and NodePath values follow the new parent
            // ids.
            foreach (var node in DeviceNodes)
            {
                SetFolderNodeImageByChild(node);
                SetTreeNodesIdAndNodePath(node);
            }
            SetDeviceButtonsEnabled();

        }
        /// <summary>
        /// 刷新GUI页面通讯地址
        /// </summary>
        private void SetServerUrl()
        {
            // The URL from the line file wins. Otherwise the address from the device's own
            // configuration is used, and the result is null when neither exists.
            ServerUrl = !string.IsNullOrEmpty(lineConfig.ConnectionOptions.ServerUrl) ? lineConfig.ConnectionOptions.ServerUrl
                        : OriginDeviceConfig?.StrAddress;
            ConnectEn = true;
            // The chosen URL is written back into the line config without setting
            // LineConfigModified.
            if (lineConfig.ConnectionOptions.ServerUrl != ServerUrl)
            {
                lineConfig.ConnectionOptions.ServerUrl = ServerUrl;
            }
        }
        #endregion

        #region 结构树操作的具体方法
        /// <summary>
        /// viewmodel 的Device配置是否修改（通道属性）
        /// </summary>
        public void SetDeviceConfigModified()
        {
            // Public hook for the editor controls to mark the device part as changed, which
            // enables saving.
            DeviceConfigModified = true;
        }
        /// <summary>
        /// 将当前的树节点的Name改成输入框输入的内容
        /// </summary>
        /// <param name="name"></param>
        public void SetDeviceCurrentNodeName(string name)
        {
            // Renames the node whose editor is showing; SetSelectItemConnect sets CurrentTreeNode.
            if (CurrentTreeNode != null)
                CurrentTreeNode.Name = name;
        }
        /// <summary>
        /// 将服务器的指定节点的子目录添加到设备树上
        /// </summary>
        private void DoubleDownAddNode()
        {
            // Nothing happens without both a server selection and a device selection.
            if (SelectServerNode == null)
            {
                return;
            }
            TreeNodeModel parentNode = null;
            int index = -1;
            NodeType nodeType = NodeType.ItemNode;
            if (SelectDeviceNode == null)
            {
                return;
            }
            // The add is also refused when GetAncestors(true) of the device selection contains a
            // node of type DeviceSubscribeParentNode or DeviceCommandParentNode.
            if (SelectDeviceNode.GetAncestors(true).Any(item => item.NodeType == NodeType.DeviceSubscribeParentNode || item.NodeType == NodeType.DeviceCommandParentNode))
            {
                return;
            }
            if (SelectDeviceNode != null)
            {
                // Object-class server nodes may only go to the object part. They go into the first
                // object file under the root (created if none exists), into a selected object
                // file, or right after a selected object node. Any other device selection leaves
                // parentNode null, and nothing is added.
                if (SelectServerNode.Nodeclass == NodeClass.Object)
                {
                    if (SelectDeviceNode.NodeType == NodeType.ObjectFileParentNode)
                    {
                        if (SelectDeviceNode.ChildrenNodes.Count == 0)
                        {
                            var objNode = GetSubscribeNodeNoName();
                            objNode.NodeType = NodeType.ObjectFileNode;
                            SelectDeviceNode.ChildrenNodes.Add(objNode);
                        }
                        parentNode = SelectDeviceNode.ChildrenNodes[0];
                        nodeType = NodeType.ObjectNode;
                    }
                    else if (SelectDeviceNode.NodeType == NodeType.ObjectFileNode)
                    {
                        parentNode = SelectDeviceNode;
                        nodeType = NodeType.ObjectNode;
                    }
                    else if (SelectDeviceNode.NodeType == NodeType.ObjectNode)
                    {
                        if (SelectDeviceNode.Parent != null)
                        {
                            index = SelectDeviceNode.Parent.ChildrenNodes.IndexOf(SelectDeviceNode);
                            if (index >= 0)
                            {
                                parentNode = SelectDeviceNode.Parent;
                                nodeType = NodeType.ObjectNode;
                            }
                        }
                    }
                }
                else if (SelectDeviceNode.NodeType == NodeType.DeviceSubscribeParentNode)
                {

                    // Other server nodes go into the first subscription under the subscription
                    // root; an unnamed one is created when the root is empty.
                    if (SelectDeviceNode.ChildrenNodes.Count == 0)
                    {
                        var objNode = GetSubscribeNodeNoName();
                        SelectDeviceNode.ChildrenNodes.Add(objNode);
                    }
                    parentNode = SelectDeviceNode.ChildrenNodes[0];
                    nodeType = NodeType.ItemNode;
                }
                else if (SelectDeviceNode.NodeType == NodeType.SubscribeNode)
                {
                    // When a subscription or the command root is selected, the node is appended
                    // inside it. When a command or item is selected, the node goes right after it
                    // in the same parent.
                    parentNode = SelectDeviceNode;
                    nodeType = NodeType.ItemNode;
                }
                else if (SelectDeviceNode.NodeType == NodeType.DeviceCommandParentNode)
                {
                    parentNode = SelectDeviceNode;
                    nodeType = NodeType.CommandNode;
                }
                else if (SelectDeviceNode.NodeType == NodeType.CommandNode)
                {
                    if (DeviceNodes.Count > 2 && DeviceNodes[2] != null)
                    {
                        // A selected command is used only when it is a direct child of the command
                        // root.
                        index = DeviceNodes[2].ChildrenNodes.IndexOf(SelectDeviceNode);
                        if (index >= 0)
                        {
                            parentNode = SelectDeviceNode.Parent;
                            nodeType = NodeType.CommandNode;
                        }
                    }
                }
                else if (SelectDeviceNode.NodeType == NodeType.ItemNode)
                {
                    if (SelectDeviceNode.Parent != null)
                    {
                        index = SelectDeviceNode.Parent.ChildrenNodes.IndexOf(SelectDeviceNode);
                        if (index >= 0)
                        {
                            parentNode = SelectDeviceNode.Parent;
                            nodeType = NodeType.ItemNode;
                        }
                    }
                }
            }
            else
            {
                if (DeviceNodes.Count > 1)
                {
                    if (SelectServerNode.Nodeclass == NodeClass.Object)
                    {
                        if (DeviceNodes[1].ChildrenNodes.Count == 0)
                        {
                            var objNode = GetSubscribeNodeNoName();
                            objNode.NodeType = NodeType.ObjectFileNode;
                            DeviceNodes[1].ChildrenNodes.Add(objNode);
                        }
                        parentNode = DeviceNodes[1].ChildrenNodes[0];
                        nodeType = NodeType.ObjectNode;
                    }
                    else
                    {
                        if (DeviceNodes[0].ChildrenNodes.Count == 0)
                        {
                            var subNode = GetSubscribeNodeNoName();
                            DeviceNodes[0].ChildrenNodes.Add(subNode);
                        }
                        parentNode = DeviceNodes[0].ChildrenNodes[0];
                        nodeType = NodeType.ItemNode;
                    }
                }
            }


            if (parentNode != null)
            {
                // The new node's id comes from the device counter. Its view model copies that id
                // and the NodePath so the exported config matches the tree.
                TreeNodeModel treeNodeModel = new TreeNodeModel(DeviceNodeId, nodeType, SelectServerNode, parentNode);
                if (nodeType == NodeType.ItemNode)
                {
                    // Building the view model reads the node's value from the server to find its
                    // data type. Item nodes and object nodes differ only in IsStruct.
                    ItemConfigVm itemConfigVm = GetNewItemConfigVm(SelectServerNode.NodeTag);
                    itemConfigVm.Nodeclass = treeNodeModel.Nodeclass;
                    itemConfigVm.Id = treeNodeModel.Id;
                    itemConfigVm.NodePath = treeNodeModel.NodePath;
                    treeNodeModel.Tag = itemConfigVm;
                }
                else if (nodeType == NodeType.CommandNode)
                {
                    // The command number is set to the node id. The parent's server tag is passed
                    // so a method command can record its parent object.
                    CommandConfigVm commandConfigVm = GetNewCommandConfigVm(SelectServerNode.NodeTag, parentNode.NodeTag);
                    commandConfigVm.Nodeclass = treeNodeModel.Nodeclass;
                    commandConfigVm.Id = treeNodeModel.Id;
                    commandConfigVm.CmdNum = treeNodeModel.Id;
                    commandConfigVm.NodePath = treeNodeModel.NodePath;
                    treeNodeModel.Tag = commandConfigVm;
                }
                else if (nodeType == NodeType.ObjectNode)
                {
                    ItemConfigVm itemConfigVm = GetNewItemConfigVm(SelectServerNode.NodeTag);
                    itemConfigVm.Nodeclass = treeNodeModel.Nodeclass;
                    itemConfigVm.Id = treeNodeModel.Id;
                    itemConfigVm.NodePath = treeNodeModel.NodePath;
                    itemConfigVm.IsStruct = true;
                    treeNodeModel.Tag = itemConfigVm;
                }
                treeNodeModel.IconPath = GetDeviceNodeImageByNodeType(treeNodeModel);
                AddDeviceNodeEvent(treeNodeModel);
                SelectDeviceNode = treeNodeModel;
                treeNodeModel.IsSelect = true;
                // index is -1 when appending. Otherwise it is the selected sibling's position, and
                // the new node goes right after it. Example: a selection at index 1 of 4 children
                // inserts at 2; a selection at index 3 of 4 appends, which is the same place.
                if (index == -1)
                {
                    parentNode.ChildrenNodes.Add(treeNodeModel);
                }
                else
                {
                    if (index <= parentNode.ChildrenNodes.Count - 2)
                    {
                        parentNode.ChildrenNodes.Insert(index + 1, treeNodeModel);
                    }
                    else
                    {
                        parentNode.ChildrenNodes.Add(treeNodeModel);
                    }
                }
                // Adding anything enables the device search and marks the device config modified.
                // Then the editor opens for the new node.
                DeviceSearchEn = true;
                DeviceConfigModified = true;
                SetSelectItemConnect(SelectDeviceNode);
            }
        }
        /// <summary>
        /// 将服务器的指定节点的子目录添加到设备树上（Item）
        /// </summary>
        private void AddItemNodes()
        {
            TreeNodeModel parentNode = null;
            int index = -1;
            NodeType nodeType = NodeType.ItemNode;
            // Picks the target container from the device selection. That is the first subscription
            // under the subscription root (created when missing), a selected subscription, or the
            // parent of a selected item with the insert position after it. With no selection, the
            // first subscription of DeviceNodes[0] is used.
            if (SelectDeviceNode != null)
            {
                if (SelectDeviceNode.NodeType == NodeType.DeviceSubscribeParentNode)
                {

                    if (SelectDeviceNode.ChildrenNodes.Count == 0)
                    {
                        var objNode = GetSubscribeNodeNoName();
                        SelectDeviceNode.ChildrenNodes.Add(objNode);
                    }
                    parentNode = SelectDeviceNode.ChildrenNodes[0];
                    nodeType = NodeType.ItemNode;
                }
                else if (SelectDeviceNode.NodeType == NodeType.SubscribeNode)
                {
                    parentNode = SelectDeviceNode;
                    nodeType = NodeType.ItemNode;
                }
                else if (SelectDeviceNode.NodeType == NodeType.ItemNode)
                {
                    if (SelectDeviceNode.Parent != null)
                    {
                        index = SelectDeviceNode.Parent.ChildrenNodes.IndexOf(SelectDeviceNode);
                        if (index >= 0)
                        {
                            parentNode = SelectDeviceNode.Parent;
                            nodeType = NodeType.ItemNode;
                        }
                    }
                }
            }
            else
            {
                if (DeviceNodes.Count > 0)
                {
                    if (DeviceNodes[0].ChildrenNodes.Count == 0)
                    {
                        var objNode = GetSubscribeNodeNoName();
                        DeviceNodes[0].ChildrenNodes.Add(objNode);
                    }
                    parentNode = DeviceNodes[0].ChildrenNodes[0];
                    nodeType = NodeType.ItemNode;
                }
            }


            if (parentNode != null)
            {
                ObservableCollection<TreeNodeModel> treeNodeModels = new ObservableCollection<TreeNodeModel>();
                // Each top-level server node contributes its checked nodes, cloned as entries of
                // the chosen node type by CloneAllCheckNodes.
                foreach (var item in ServerNodes)
                {
                    treeNodeModels.AddRange(item.CloneAllCheckNodes(nodeType));
                }
                if (treeNodeModels.Count > 0)
                {
                    foreach (var node in treeNodeModels)
                    {
                        // Only the top-level clones get the target as parent; their own children
                        // keep the parents set during cloning.
                        node.Parent = parentNode;
                    }
                    // View models are built for the whole cloned subtree, which may read each
                    // node's value from the server.
                    SetAllNodeTags(treeNodeModels);

                    // The last clone becomes the selection, so its editor opens after the insert.
                    SelectDeviceNode = treeNodeModels[treeNodeModels.Count - 1];
                    SelectDeviceNode.IsSelect = true;
                    AddDeviceAllNodesEvent(treeNodeModels);
                    if (index == -1)
                    {
                        parentNode.ChildrenNodes.AddRange(treeNodeModels);
                    }
                    else
                    {
                        // Each clone is inserted right after the previous one, which keeps their
                        // order. Example: with the selected item at index 2 of 5 and three clones,
                        // they are inserted at 3, 4 and 5. If the selected item were last (index 4
                        // of 5), each clone would be appended.
                        foreach (var node in treeNodeModels)
                        {
                            if (index <= parentNode.ChildrenNodes.Count - 2)
                            {
                                parentNode.ChildrenNodes.Insert(++index, node);
                            }
                            else
                            {
                                parentNode.ChildrenNodes.Add(node);
                            }
                        }
                    }
                    // Inserted subtrees are renumbered so ids and NodePath values follow their new
                    // position.
                    foreach (var node in treeNodeModels)
                    {
                        SetTreeNodesIdAndNodePath(node);
                    }
                    SetSelectItemConnect(SelectDeviceNode);
                    DeviceSearchEn = true;
                    DeviceConfigModified = true;
                }
            }
        }
        /// <summary>
        /// 将服务器的指定节点的子目录添加到设备树上（Object）
        /// </summary>
        private void AddObjectNodes()
        {
            TreeNodeModel parentNode = null;
            int index = -1;
            // Target selection mirrors AddItemNodes for the object part. The target is the first
            // object file under DeviceNodes[1] (created when missing), a selected object file, or
            // the position right after a selected object node.
            if (SelectDeviceNode != null)
            {
                if (SelectDeviceNode.NodeType == NodeType.ObjectFileParentNode)
                {

                    if (SelectDeviceNode.ChildrenNodes.Count == 0)
                    {
                        var objNode = GetSubscribeNodeNoName();
                        objNode.NodeType = NodeType.ObjectFileNode;
                        SelectDeviceNode.ChildrenNodes.Add(objNode);
                    }
                    parentNode = SelectDeviceNode.ChildrenNodes[0];
                }
                else if (SelectDeviceNode.NodeType == NodeType.ObjectFileNode)
                {
                    parentNode = SelectDeviceNode;
                }
                else if (SelectDeviceNode.NodeType == NodeType.ObjectNode)
                {
                    if (DeviceNodes.Count > 1 && DeviceNodes[1] != null)
                    {
                        index = SelectDeviceNode.Parent.ChildrenNodes.IndexOf(SelectDeviceNode);
                        if (index >= 0)
                        {
                            parentNode = SelectDeviceNode.Parent;
                        }
                    }
                }
            }
            else
            {
                if (DeviceNodes.Count > 1)
                {
                    if (DeviceNodes[1].ChildrenNodes.Count == 0)
                    {
                        var objNode = GetSubscribeNodeNoName();
                        objNode.NodeType = NodeType.ObjectFileNode;
                        DeviceNodes[1].ChildrenNodes.Add(objNode);
                    }
                    parentNode = DeviceNodes[1].ChildrenNodes[0];
                }
            }


            if (parentNode != null)
            {
                ObservableCollection<TreeNodeModel> treeNodeModels = new ObservableCollection<TreeNodeModel>();
                // Gathers every checked server node at any depth except NULL placeholders. Partly
                // checked (null) nodes are left out.
                List<TreeNodeModel> allCheckNodes = (from x in TreeNodeModelHelper.GetAllNodes(ServerNodes)
                                                     where x.Name != "NULL" && x.IsChecked == true
                                                     select x).ToList();
                // Distinct guards ToDictionary against a duplicate key; the dictionary only serves
                // as a fast membership test for parents.
                Dictionary<TreeNodeModel, TreeNodeModel> map = allCheckNodes.Distinct().ToDictionary(x => x);
                // Only the topmost checked nodes are kept, meaning those whose parent is not
                // itself checked, and each is cloned with CreateClone(false). For example,
                // checking a folder and two of its variables keeps just the folder.
                List<TreeNodeModel> allCheckNodesCopy = (from x in allCheckNodes
                                                         where x.Parent == null || (x.Parent != null && map.ContainsKey(x.Parent) == false)
                                                         select x.CreateClone(false)).ToList();
                treeNodeModels.AddRange(allCheckNodesCopy);
                if (treeNodeModels.Count > 0)
                {
                    foreach (var node in treeNodeModels)
                    {
                        // All clones become object nodes under the target. They then get view
                        // models, handlers and ids as in AddItemNodes.
                        node.NodeType = NodeType.ObjectNode;
                        node.Parent = parentNode;
                    }
                    SetAllNodeTags(treeNodeModels);
                    SelectDeviceNode = treeNodeModels[treeNodeModels.Count - 1];
                    SelectDeviceNode.IsSelect = true;
                    AddDeviceAllNodesEvent(treeNodeModels);
                    if (index == -1)
                    {
                        parentNode.ChildrenNodes.AddRange(treeNodeModels);
                    }
                    else
                    {
                        foreach (var node in treeNodeModels)
                        {
                            if (index <= parentNode.ChildrenNodes.Count - 2)
                            {
                                parentNode.ChildrenNodes.Insert(++index, node);
                            }
                            else
                            {
                                parentNode.ChildrenNodes.Add(node);
                            }
                        }
                    }
                    foreach (var node in treeNodeModels)
                    {
                        SetTreeNodesIdAndNodePath(node);
                    }
                    SetSelectItemConnect(SelectDeviceNode);
                    DeviceSearchEn = true;
                    DeviceConfigModified = true;
                }
            }
        }
        /// <summary>
        /// 切换设备树选中的树节点的配置页面
        /// </summary>
        /// <param name="treeNode"></param>
        private void SetSelectItemConnect(TreeNodeModel treeNode)
        {
            if (treeNode != null)
            {
                // Chooses the editor control by node type and hands the node's Tag view model to
                // the matching shared editor view model. CurrentTreeNode is updated only for types
                // that have an editor, so renames apply to the last edited node.
                switch (treeNode.NodeType)
                {
                    case NodeType.ServerParentNode:

                        break;
                    case NodeType.ItemNode:
                        CurrentContent = _ItemView;
                        CurrentTreeNode = treeNode;
                        ItemConfigVm itemConfigVm = treeNode.Tag as ItemConfigVm;
                        ViewModelLocatorCustom.CtrlItemVm.SetItemConfigVm(itemConfigVm);
                        break;
                    case NodeType.CommandNode:
                        // Command nodes of class Object have no command settings and show the
                        // empty view.
                        if (treeNode.Nodeclass == NodeClass.Object)
                        {
                            CurrentContent = _emptyItemView;
                        }
                        else
                        {
                            CurrentContent = _commandView;
                            CurrentTreeNode = treeNode;
                            CommandConfigVm commandConfigVm = treeNode.Tag as CommandConfigVm;
                            ViewModelLocatorCustom.CtrlCommandVm.SetCommandConfigVm(commandConfigVm);
                        }
                        break;
                    case NodeType.SubscribeNode:
                        CurrentContent = _subscriptionView;
                        CurrentTreeNode = treeNode;
                        SubscriptionConfigVm subscriptionConfigVm = treeNode.Tag as SubscriptionConfigVm;
                        ViewModelLocatorCustom.CtrlSubscriptionVm.SetSubscriptionConfigVm(subscriptionConfigVm);
                        break;
                    case NodeType.EmptyNode:
                        CurrentContent = _emptyItemView;
                        break;
                    case NodeType.DeviceSubscribeParentNode:
                        CurrentContent = _emptyItemView;
                        break;
                    case NodeType.DeviceCommandParentNode:
                        CurrentContent = _emptyItemView;
                        break;
                    case NodeType.ObjectFileParentNode:
                        CurrentContent = _emptyItemView;
                        break;
                    case NodeType.ObjectFileNode:
                        // Object files use the same subscription editor as ordinary subscriptions.
                        CurrentContent = _subscriptionView;
                        CurrentTreeNode = treeNode;
                        SubscriptionConfigVm objectSubscriptionConfigVm = treeNode.Tag as SubscriptionConfigVm;
                        ViewModelLocatorCustom.CtrlSubscriptionVm.SetSubscriptionConfigVm(objectSubscriptionConfigVm);
                        break;
                    case NodeType.ObjectNode:
                        CurrentContent = _ItemView;
                        CurrentTreeNode = treeNode;
                        ItemConfigVm objectItemConfigVm = treeNode.Tag as ItemConfigVm;
                        ViewModelLocatorCustom.CtrlItemVm.SetItemConfigVm(objectItemConfigVm);
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// 是否展开服务端节点
        /// </summary>
        /// <param name="treeNode"></param>
        private void IsExpandedServerNode(TreeNodeModel treeNode)
        {
            if (treeNode != null && treeNode.ChildrenNodes != null)
            {
                // The NULL placeholder marks a node whose children were never browsed. Once the
                // node is browsed, the placeholder is gone and expansion does nothing here.
                if (treeNode.ChildrenNodes.FirstOrDefault(s => s.Name.Equals("NULL")) != null)
                {
                    BrowseServerNode(treeNode);
                }
            }
        }
        /// <summary>
        /// 设备树节点展开动作事件
        /// </summary>
        /// <param name="treeNode"></param>
        private void IsExpandedDeviceNode(TreeNodeModel treeNode)
        {
            if (treeNode != null)
            {
                // Only subscription nodes and the subscription and command roots swap between open
                // and closed folder icons; other nodes keep their icons.
                if (treeNode.NodeType == NodeType.SubscribeNode || treeNode.NodeType == NodeType.DeviceSubscribeParentNode || treeNode.NodeType == NodeType.DeviceCommandParentNode)
                {
                    if (treeNode.IsExpanded)
                    {
                        treeNode.IconPath = ImagesDic.GetValueOrDefault("folder_open.png");
                    }
                    else
                    {
                        treeNode.IconPath = ImagesDic.GetValueOrDefault("folder_closed.png");
                    }
                }
            }
        }
        #endregion

        #region 界面按钮的检验是否开放方法
        /// <summary>
        /// 设置服务端按钮的使能状况
        /// </summary>
        private void SetServerButtonsEnabled()
        {
            // Only top-level server nodes are examined, and a partly checked root (IsChecked null)
            // also counts.
            bool anyChecked = ServerNodes.Any(s => s.IsChecked == true || s.IsChecked == null);
            AddNodeBn = anyChecked;

            // Connect and disconnect are always opposite, and server search follows whether a
            // session exists.
            if (opcSession != null)
            {
                ConnectEn = false;
                DisConnectEn = true;
                ServerSearchEn = true;
            }
            else
            {
                ConnectEn = true;
                DisConnectEn = false;
                ServerSearchEn = false;
            }
        }
        /// <summary>
        /// 设置设备树按钮的使能状况
        /// </summary>
        private void SetDeviceButtonsEnabled()
        {
            // RemoveNodeBn likewise looks only at the device roots, counting checked and partly
            // checked ones.
            bool anyChecked = DeviceNodes.Any(s => s.IsChecked == true || s.IsChecked == null);
            RemoveNodeBn = anyChecked;
            if (DeviceNodes.Count > 0)
            {
                // This needs at least two roots, which InitDeviceNodes provides. Search is enabled
                // while the subscription root or the object root has children; commands alone do
                // not enable it.
                if (DeviceNodes[0].ChildrenNodes.Count > 0 || DeviceNodes[1].ChildrenNodes.Count > 0)
                {
                    DeviceSearchEn = true;
                }
                else
                {
                    DeviceSearchEn = false;
                }
            }
        }
        /// <summary>
        /// 递归遍历服务端指定节点的子目录，将符合条件的节点高亮显示
        /// </summary>
        /// <param name="treeNode"></param>
        /// <param name="searchText"></param>
        /// <returns></returns>
        private bool SearchServer(TreeNodeModel treeNode, string searchText)
        {
            bool isMatch = false;
            // Expanding first browses any unfilled node, so the search loads server children as it
            // descends and visits them in the same call.
            IsExpandedServerNode(treeNode);
            // Matching is a case-sensitive substring test. Nodes that do not match get the
            // transparent brush, which clears highlights from earlier searches.
            if (treeNode.Name.Contains(searchText))
            {
                treeNode.BackgroundColor = SearchColor;
                isMatch = true;
            }
            else
            {
                treeNode.BackgroundColor = TransparentColor;
            }
            if (treeNode.ChildrenNodes.Count > 0)
            {
                bool subMatch = false;
                // Every child is visited even after a match, so all highlights are updated. A
                // match anywhere below makes this node report a match.
                foreach (var childNode in treeNode.ChildrenNodes)
                {
                    subMatch = SearchServer(childNode, searchText);
                    if (subMatch)
                    {
                        isMatch = subMatch;
                    }
                }
            }

            // Nodes on the path to a match are expanded so the match becomes visible. Example:
            // searching Temp in Boiler > Temperature highlights Temperature and expands Boiler.
            if (isMatch)
            {
                treeNode.IsExpanded = true;
            }
            return isMatch;
        }
        /// <summary>
        /// 递归遍历设备树指定节点的子目录，将符合条件的节点高亮显示
        /// </summary>
        /// <param name="treeNode"></param>
        /// <param name="searchText"></param>
        /// <returns></returns>
        private bool SearchDevice(TreeNodeModel treeNode, string searchText)
        {
            bool isMatch = false;
            // Follows the same rules as SearchServer, without browsing, because all device nodes
            // are already in memory.
            if (treeNode.Name.Contains(searchText))
            {
                treeNode.BackgroundColor = SearchColor;
                isMatch = true;
            }
            else
            {
                treeNode.BackgroundColor = TransparentColor;
            }
            if (treeNode.ChildrenNodes.Count > 0)
            {
                bool subMatch = false;
                foreach (var childNode in treeNode.ChildrenNodes)
                {
                    subMatch = SearchDevice(childNode, searchText);
                    if (subMatch)
                    {
                        isMatch = subMatch;
                    }
                }
            }
            if (isMatch)
            {
                treeNode.IsExpanded = true;
            }
            return isMatch;
        }

        public void CloseWin()
        {
            // Closing the session also clears the server tree. Device handlers are then detached
            // before the device roots are cleared.
            DisconnectFromOpcServer();
            ClearTreeNodes(DeviceNodes, false);
            DeviceNodes.Clear();
            ImagesDic.Clear();
            // The shared editor and security view models are reset so the next Initialize starts
            // from a clean state.
            ViewModelLocatorCustom.CtrlItemVm.CloseWin();
            ViewModelLocatorCustom.CtrlCommandVm.CloseWin();
            ViewModelLocatorCustom.CtrlSubscriptionVm.CloseWin();
            ViewModelLocatorCustom.SecurityOptionsVm.CloseWin();

            DeviceConfigModified = false;
            LineConfigModified = false;
            SelectDeviceNode = null;
            SelectServerNode = null;
            // Both counters go back to 0; Initialize sets them to 0 again as well.
            DeviceNodeId = 0;
            ServerNodeId = 0;
            // Both config objects are dropped; DeviceConfig_Load creates new ones on the next
            // Initialize.
            lineConfig = null;
            if (deviceConfig != null)
            {
                deviceConfig.Commands.Clear();
                deviceConfig.Subscriptions.Clear();
            }
            deviceConfig = null;
            ConnectEn = true;
        }
        #endregion

        #region 类型转换的方法
        /// <summary>
        /// ItemConfig 转 ItemConfigVm
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public ItemConfigVm ConfigToViewModel(ItemConfig config)
        {
            // Each conversion creates a new destination object through the AutoMapper
            // configuration passed to the constructor.
            return _mapper.Map<ItemConfigVm>(config);
        }
        /// <summary>
        /// ItemConfigVm 转 ItemConfig
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public ItemConfig ViewModelToConfig(ItemConfigVm config)
        {
            return _mapper.Map<ItemConfig>(config);
        }
        /// <summary>
        /// CommandConfig 转 CommandConfigVm
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public CommandConfigVm CommandConfigToViewModel(CommandConfig config)
        {
            return _mapper.Map<CommandConfigVm>(config);
        }
        /// <summary>
        /// CommandConfigVm 转 CommandConfig
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public CommandConfig ViewModelToCommandConfig(CommandConfigVm config)
        {
            return _mapper.Map<CommandConfig>(config);
        }

        /// <summary>
        /// SubscriptionConfig 转 SubscriptionConfigVm
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public SubscriptionConfigVm ConfigToViewModel(SubscriptionConfig config)
        {
            return _mapper.Map<SubscriptionConfigVm>(config);
        }

        /// <summary>
        /// SubscriptionConfigVm 转 SubscriptionConfig
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public SubscriptionConfig ViewModelToConfig(SubscriptionConfigVm config)
        {
            return _mapper.Map<SubscriptionConfig>(config);
        }

        /// <summary>
        /// OpcConnectionOptions 转 OpcConnectionOptionsVm
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public OpcConnectionOptionsVm ConfigToViewModelOpcConnect(OpcConnectionOptions config)
        {
            // Used by the security dialog so it edits a mapped copy rather than lineConfig itself.
            return _mapper.Map<OpcConnectionOptionsVm>(config);
        }
        /// <summary>
        /// OpcConnectionOptionsVm  转 OpcConnectionOptions
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public OpcConnectionOptions ViewModelToConfigOpcConnect(OpcConnectionOptionsVm config)
        {
            return _mapper.Map<OpcConnectionOptions>(config);
        }
        #endregion

        #region 树节点的工具方法
        /// <summary>
        /// 添加服务端树节点事件
        /// </summary>
        /// <param name="treeNode"></param>
        private void AddServerNodeEvent(TreeNodeModel treeNode)
        {
            // Server nodes report only selection and expansion here; check changes are wired
            // separately for top-level nodes in BrowseServerNode.
            treeNode.NodeSelected += SelectServerChangedEvent;
            treeNode.NodeExpanded += IsExpandedServerNodeEvent;
        }
        /// <summary>
        /// 删除服务端树节点事件
        /// </summary>
        /// <param name="treeNode"></param>
        private void RemoveServerNodeEvent(TreeNodeModel treeNode)
        {
            // Must mirror AddServerNodeEvent so removed nodes no longer reach this view model.
            treeNode.NodeSelected -= SelectServerChangedEvent;
            treeNode.NodeExpanded -= IsExpandedServerNodeEvent;
        }
        /// <summary>
        /// 添加设备树事件
        /// </summary>
        /// <param name="treeNode"></param>
        private void AddDeviceNodeEvent(TreeNodeModel treeNode)
        {
            // Device nodes report selection, expansion and check changes.
            treeNode.NodeSelected += SelectDeviceNodeChangedEvent;
            treeNode.NodeExpanded += IsExpandedDeviceNodeEvent;
            treeNode.NodeChecked += IsCheckDeviceNodeEvent;
        }
        /// <summary>
        /// 删除设备树事件
        /// </summary>
        /// <param name="treeNode"></param>
        private void RemoveDeviceNodeEvent(TreeNodeModel treeNode)
        {
            treeNode.NodeSelected -= SelectDeviceNodeChangedEvent;
            treeNode.NodeExpanded -= IsExpandedDeviceNodeEvent;
            treeNode.NodeChecked -= IsCheckDeviceNodeEvent;
        }
        /// <summary>
        /// 递归为节点集合及其子节点添加设备树事件
        /// </summary>
        /// <param name="treeNodes"></param>
        private void AddDeviceAllNodesEvent(ObservableCollection<TreeNodeModel> treeNodes)
        {
            // Recurses through the whole subtree so cloned children respond like the nodes they
            // were added with.
            foreach (var node in treeNodes)
            {
                AddDeviceNodeEvent(node);
                if (node.ChildrenNodes.Count > 0)
                {
                    AddDeviceAllNodesEvent(node.ChildrenNodes);
                }
            }
        }
        /// <summary>
        /// 从资源中加载图片
        /// </summary>
        /// <param name="resourcePath"></param>
        /// <returns></returns>
        private ImageSource LoadImageFromResource(string resourcePath)
        {
            // The path is a WPF pack URI naming an image resource in the DrvOpcUa.View assembly.
            return new BitmapImage(new Uri(resourcePath, UriKind.RelativeOrAbsolute));
        }
        /// <summary>
        /// 生成测试的服务节点集合
        /// </summary>
        private void TestDataInit()
        {
            // Fills the server tree with ten sample roots of five children each. All of them have
            // id -1 and no server tags.
            for (int i = 0; i < 10; i++)
            {
                TreeNodeModel treeNode = new TreeNodeModel(-1)
                {
                    Name = "Node" + i.ToString(),
                    ChildrenNodes = new ObservableCollection<TreeNodeModel> { },
                    IconPath = ImagesDic.GetValueOrDefault("obj.png")
                };
                for (int j = 0; j < 5; j++)
                {
                    TreeNodeModel subNode = new TreeNodeModel(-1)
                    {
                        Name = "ChildNode" + j.ToString(),
                        IconPath = ImagesDic.GetValueOrDefault("variable.png")
                    };
                    treeNode.ChildrenNodes.Add(subNode);
                }
                ServerNodes.Add(treeNode);
            }

        }
        /// <summary>
        /// 初始化设备树的节点和对应的事件
        /// </summary>
        private void InitDeviceNodes()
        {
            // Creates the two fixed roots in this order, so DeviceNodes[0] is the subscription
            // root and DeviceNodes[1] the object root. FillDeviceTree adds the command root as
            // DeviceNodes[2], and the index-based code throughout relies on these positions.
            DeviceNodes = new ObservableCollection<TreeNodeModel> { };
            TreeNodeModel deviceNodeFolder = new TreeNodeModel(DeviceNodeId);
            deviceNodeFolder.Name = LangDeviceConfig["PropertyNode"];
            deviceNodeFolder.IsExpanded = true;
            deviceNodeFolder.NodeType = NodeType.DeviceSubscribeParentNode;
            deviceNodeFolder.IconPath = ImagesDic.GetValueOrDefault("folder_closed.png");
            deviceNodeFolder.NodeExpanded += IsExpandedDeviceNodeEvent;
            AddDeviceNodeEvent(deviceNodeFolder);
            DeviceNodes.Add(deviceNodeFolder);

            TreeNodeModel objectNodes = new TreeNodeModel(DeviceNodeId);
            objectNodes.Name = LangDeviceConfig["ObjectNode"];
            objectNodes.IsExpanded = true;
            objectNodes.NodeType = NodeType.ObjectFileParentNode;
            objectNodes.IconPath = ImagesDic.GetValueOrDefault("folder_closed.png");
            objectNodes.NodeExpanded += IsExpandedDeviceNodeEvent;
            AddDeviceNodeEvent(objectNodes);
            DeviceNodes.Add(objectNodes);

        }
        /// <summary>
        /// 额外添加的方法节点
        /// </summary>
        private void AddDeviceCommandParentNodes()
        {
            // The command root is built like the other two roots but typed as
            // DeviceCommandParentNode.
            TreeNodeModel deviceNodeFolder = new TreeNodeModel(DeviceNodeId);
            deviceNodeFolder.Name = LangDeviceConfig["CommandsNode"];
            deviceNodeFolder.IsExpanded = true;
            deviceNodeFolder.NodeType = NodeType.DeviceCommandParentNode;
            deviceNodeFolder.IconPath = ImagesDic.GetValueOrDefault("folder_closed.png");
            deviceNodeFolder.NodeExpanded += IsExpandedDeviceNodeEvent;
            AddDeviceNodeEvent(deviceNodeFolder);
            DeviceNodes.Add(deviceNodeFolder);
        }
        /// <summary>
        /// 创建一个未命名的订阅节点(新添加的虚拟文件夹)
        /// </summary>
        /// <returns></returns>
        private TreeNodeModel GetSubscribeNodeNoName()
        {
            // New subscriptions carry a view model mapped from a default SubscriptionConfig and
            // start expanded with the open folder icon. The parent is always set to the
            // subscription root, also when a caller turns the node into an object file.
            TreeNodeModel subscription = new TreeNodeModel(DeviceNodeId);
            subscription.Name = LangDeviceConfig["UnnamedSubscription"];
            subscription.IconPath = ImagesDic.GetValueOrDefault("folder_open.png");
            subscription.IsExpanded = true;
            subscription.Tag = ConfigToViewModel(new SubscriptionConfig() { });
            subscription.NodeType = NodeType.SubscribeNode;
            subscription.Parent = DeviceNodes[0];
            subscription.NodeExpanded += IsExpandedDeviceNodeEvent;
            AddDeviceNodeEvent(subscription);
            return subscription;
        }
        /// <summary>
        /// 创建一个没有名称的服务节点
        /// </summary>
        /// <returns></returns>
        private TreeNodeModel GetServerNULLNameNode()
        {
            // This placeholder sits under unbrowsed server nodes. IsExpandedServerNode and
            // AddObjectNodes test for its Name of NULL, and reading ServerNodeId gives it an id of
            // its own.
            TreeNodeModel nullNode = new TreeNodeModel(ServerNodeId);
            nullNode.Name = "NULL";
            nullNode.NodeType = NodeType.EmptyNode;
            AddDeviceNodeEvent(nullNode);
            return nullNode;
        }
        /// <summary>
        /// 根据节点的配置属性确定给节点设置的图片类型(方法、变量和对象)
        /// </summary>
        /// <param name="nodeClass"></param>
        /// <returns></returns>
        private ImageSource GetImageSourceByNodeClass(NodeClass nodeClass)
        {
            // Object is tested before Method, and every other class, such as Variable, gets the
            // variable icon.
            if (nodeClass.HasFlag(NodeClass.Object))
            {
                return ImagesDic.GetValueOrDefault("obj.png");
            }
            else if (nodeClass.HasFlag(NodeClass.Method))
            {
                return ImagesDic.GetValueOrDefault("method.png");
            }
            else
            {
                return ImagesDic.GetValueOrDefault("variable.png");
            }
        }
        /// <summary>
        /// 根据节点的配置属性确定命令节点的图片类型
        /// </summary>
        /// <param name="nodeClass"></param>
        /// <returns></returns>
        private ImageSource GetCommandImageByNodeClass(NodeClass nodeClass)
        {
            // Same as GetImageSourceByNodeClass, except that nodes that are neither objects nor
            // methods get the command icon.
            if (nodeClass.HasFlag(NodeClass.Object))
            {
                return ImagesDic.GetValueOrDefault("obj.png");
            }
            else if (nodeClass.HasFlag(NodeClass.Method))
            {
                return ImagesDic.GetValueOrDefault("method.png");
            }
            else
            {
                return ImagesDic.GetValueOrDefault("cmd.png");
            }
        }
        /// <summary>
        /// 根据编辑选项确定默认的标签代码
        /// </summary>
        /// <param name="serverNodeTag"></param>
        /// <returns></returns>
        private string GetTagCode(ServerNodeTag serverNodeTag)
        {
            string tagCode;
            // Follows the editing option: NodeID uses the node id text, and any other setting uses
            // the display name.
            if (deviceConfig.EditingOptions.DefaultTagCode == DefaultTagCode.NodeID)
            {
                tagCode = serverNodeTag.NodeIdStr;
            }
            else
            {
                tagCode = serverNodeTag.DisplayName;
            }
            return tagCode;
        }
        /// <summary>
        /// 读取服务端节点的值，确定其数据类型和是否为数组
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="dataTypeName"></param>
        /// <param name="isArray"></param>
        /// <returns></returns>
        private bool GetDataType(NodeId nodeId, out string dataTypeName, out bool isArray)
        {
            // These two checks throw before the try block, so a missing node id or session reaches
            // the caller instead of the error dialog.
            if (nodeId == null)
            {
                throw new ArgumentNullException(nameof(nodeId));
            }
            if (opcSession == null)
            {
                throw new InvalidOperationException("OPC session must not be null.");
            }
            try
            {
                ReadValueIdCollection nodesToRead = new ReadValueIdCollection
                {
                    new ReadValueId
                    {
                        NodeId = nodeId,
                        AttributeId = Attributes.Value
                    }
                };
                // Reads only the Value attribute of one node, without timestamps. The two Validate
                // calls throw on a response that does not match the request, and the catch turns
                // that into a dialog.
                opcSession.Read(null, 0, TimestampsToReturn.Neither, nodesToRead,
                    out DataValueCollection results, out DiagnosticInfoCollection diagnosticInfos);
                ClientBase.ValidateResponse(results, nodesToRead);
                ClientBase.ValidateDiagnosticInfos(diagnosticInfos, nodesToRead);
                DataValue dataValue = results[0];
                // A bad status or a null value cannot reveal a type. The node is then reported as
                // STRUCT and not an array, and the read still counts as success.
                if (StatusCode.IsNotGood(dataValue.StatusCode) || dataValue.Value == null)
                {
                    dataTypeName = "STRUCT";
                    isArray = false;
                    return true;
                }
                Type valueType = dataValue.Value.GetType();
                // The type name is that of the .NET element type. An Int32[] value gives
                // System.Int32 with isArray true. A string value, and also a string[] value, gives
                // System.String with isArray false.
                Type elementType = valueType.IsArray ? valueType.GetElementType() : valueType;
                dataTypeName = elementType.FullName;
                isArray = valueType.IsArray && elementType != typeof(string);
                return true;
            }
            catch (Exception ex)
            {
                XvisualControls.Helper.DialogHelperControl.ShowInfo(ScadaUtils.BuildErrorMessage(ex, DriverPhrases.GetDataTypeError), LangEditingOptions["Message"], LangEditingOptions["btnOK"]);
                // On failure the out values are empty and false, and callers keep their own
                // defaults.
                dataTypeName = "";
                isArray = false;
                return false;
            }
        }
        /// <summary>
        /// 根据ServerNodeTag生成一个默认的Vm配置类（ItemConfigVm属性）
        /// 包含默认名称、已激活，自动读取变量类型。
        /// </summary>
        /// <param name="serverNodeTag"></param>
        /// <returns></returns>
        private ItemConfigVm GetNewItemConfigVm(ServerNodeTag serverNodeTag)
        {

            // Builds an active item from the server tag, with a tag code chosen by GetTagCode. It
            // then fills the data type and array flag from a live read; when the read fails, the
            // config has no data type.
            ItemConfig config = new ItemConfig
            {
                Active = true,                
                NodeID = serverNodeTag.NodeIdStr,
                DisplayName = serverNodeTag.DisplayName,
                TagCode = GetTagCode(serverNodeTag),
                Tag = new ItemConfigTag(0)
            };
            if (GetDataType(serverNodeTag.NodeId, out string type, out bool isArray))
            {
                config.DataTypeName = type;
                config.IsArray = isArray;
            }
            return ConfigToViewModel(config);
        }
        /// <summary>
        /// 根据ServerNodeTag生成一个默认的Vm配置类（CommandConfigVm属性）
        /// 包含默认名称、Method类型节点需要赋予父节点配置信息
        /// 其他类型节点需要查询带出数据类型
        /// </summary>
        /// <param name="serverNodeTag"></param>
        /// <param name="parentServerNodeTag"></param>
        /// <returns></returns>
        private CommandConfigVm GetNewCommandConfigVm(ServerNodeTag serverNodeTag, ServerNodeTag parentServerNodeTag)
        {
            // IsMethod comes from the node class. A method records its parent's node id when one
            // is given, while other commands read their data type from the server.
            CommandConfig config = new CommandConfig
            {
                NodeID = serverNodeTag.NodeIdStr,
                DisplayName = serverNodeTag.DisplayName,
                CmdCode = GetTagCode(serverNodeTag),
                IsMethod = serverNodeTag.ClassIs(NodeClass.Method)
            };
            if (config.IsMethod == true)
            {
                if(parentServerNodeTag != null)
                {
                    config.ParentNodeID = parentServerNodeTag.NodeIdStr;
                }
            }
            else
            {
                if (GetDataType(serverNodeTag.NodeId, out string type, out bool isArray))
                {
                    config.DataTypeName = type;
                }
            }
            return CommandConfigToViewModel(config);
        }
        /// <summary>
        /// 将所有的Node节点设置上Image和Tag信息
        /// </summary>
        /// <param name="treeNodeModels"></param>
        private void SetAllNodeTags(ObservableCollection<TreeNodeModel> treeNodeModels)
        {
            // Walks the whole subtree and sets the icons. For non-root nodes that carry a server
            // tag, it also creates the view model that the editor and the export use.
            foreach (var node in treeNodeModels)
            {
                node.IconPath = GetDeviceNodeImageByNodeType(node);
                if (node.NodeType != NodeType.ServerParentNode)
                {
                    if (node.NodeTag != null)
                    {
                        SetNodeTagByNodeClass(node);
                    }
                }
                if (node.ChildrenNodes.Count > 0)
                {
                    SetAllNodeTags(node.ChildrenNodes);
                }
            }
        }
        /// <summary>
        /// 删除所有没有被实例化的节点
        /// </summary>
        /// <param name="treeNodes"></param>
        private bool RemoveNotObjectNode(ObservableCollection<TreeNodeModel> treeNodes)
        {
            // Prunes the collection in place from the end, so RemoveAt does not shift unvisited
            // entries. A node stays when it is an Object or still has a kept descendant, and the
            // return value tells whether anything stayed. Example: a folder of class Object with
            // two variables keeps the folder and drops the variables.
            bool hasObjectNode = false;
            for (int i = treeNodes.Count - 1; i >= 0; i--)
            {
                bool IsHaveChildItem = false;
                if (treeNodes[i].ChildrenNodes.Count > 0)
                {
                    if (RemoveNotObjectNode(treeNodes[i].ChildrenNodes))
                    {
                        hasObjectNode = true;
                        IsHaveChildItem = true;
                    }
                }
                if (!IsHaveChildItem && treeNodes[i].Nodeclass != NodeClass.Object)
                {
                    treeNodes.RemoveAt(i);
                }
                else
                {
                    hasObjectNode = true;
                }
            }
            return hasObjectNode;
        }
        /// <summary>
        /// 根据节点的配置类型和树节点类型，将服务端树的自动生成设备树的节点
        /// </summary>
        /// <param name="treeNode"></param>
        private void SetNodeTagByNodeClass(TreeNodeModel treeNode)
        {
            // The view model depends on both the server node class and the device node type.
            // Object items and object nodes are read from the server, and most branches copy
            // display name, NodePath, class and id from the tree node.
            switch (treeNode.Nodeclass)
            {
                case NodeClass.Object:
                    if (treeNode.NodeType == NodeType.ItemNode)
                    {
                        ItemConfigVm itemConfigVm = GetNewItemConfigVm(treeNode.NodeTag);
                        itemConfigVm.Active = true;
                        itemConfigVm.DisplayName = treeNode.Name;
                        itemConfigVm.NodePath = treeNode.NodePath;
                        itemConfigVm.Nodeclass = treeNode.Nodeclass;
                        itemConfigVm.Id = treeNode.Id;
                        treeNode.Tag = itemConfigVm;
                    }
                    else if (treeNode.NodeType == NodeType.CommandNode)
                    {
                        // An Object-class command gets an empty command view model carrying only
                        // its name and position, which matches the empty editor shown for such
                        // commands.
                        CommandConfigVm commandConfigVm = new CommandConfigVm();
                        commandConfigVm.DisplayName = treeNode.Name;
                        commandConfigVm.NodePath = treeNode.NodePath;
                        commandConfigVm.Nodeclass = treeNode.Nodeclass;
                        commandConfigVm.Id = treeNode.Id;
                        treeNode.Tag = commandConfigVm;
                    }
                    else if (treeNode.NodeType == NodeType.ObjectNode)
                    {
                        ItemConfigVm itemConfigVm = GetNewItemConfigVm(treeNode.NodeTag);
                        itemConfigVm.Active = true;
                        itemConfigVm.DisplayName = treeNode.Name;
                        itemConfigVm.NodePath = treeNode.NodePath;
                        itemConfigVm.Nodeclass = treeNode.Nodeclass;
                        itemConfigVm.IsStruct = true;
                        itemConfigVm.Id = treeNode.Id;
                        treeNode.Tag = itemConfigVm;
                    }
                    break;
                case NodeClass.Method:
                    if (treeNode.NodeType == NodeType.ItemNode)
                    {
                        // A method placed as an item gets a bare view model, without a server
                        // read.
                        ItemConfigVm itemConfigVm = new ItemConfigVm();
                        itemConfigVm.Active = true;
                        itemConfigVm.DisplayName = treeNode.Name;
                        itemConfigVm.NodePath = treeNode.NodePath;
                        itemConfigVm.Nodeclass = treeNode.Nodeclass;
                        itemConfigVm.Id = treeNode.Id;
                        treeNode.Tag = itemConfigVm;
                    }
                    else if (treeNode.NodeType == NodeType.CommandNode)
                    {
                        CommandConfigVm commandConfigVm = GetNewCommandConfigVm(treeNode.NodeTag, treeNode.Parent.NodeTag);
                        // Reading DeviceNodeId here consumes a counter value for TxtTagNum.
                        commandConfigVm.TxtTagNum = DeviceNodeId;
                        treeNode.Tag = commandConfigVm;
                    }
                    break;
                default:
                    // Variables and other classes follow the same pattern. For items and commands,
                    // only TxtTagNum is added beyond what the factory methods set.
                    if (treeNode.NodeType == NodeType.ItemNode)
                    {
                        ItemConfigVm itemConfigVm = GetNewItemConfigVm(treeNode.NodeTag);
                        itemConfigVm.Active = true;
                        itemConfigVm.TxtTagNum = DeviceNodeId;
                        treeNode.Tag = itemConfigVm;
                    }
                    else if (treeNode.NodeType == NodeType.CommandNode)
                    {
                        CommandConfigVm commandConfigVm = GetNewCommandConfigVm(treeNode.NodeTag, treeNode.Parent?.NodeTag);
                        commandConfigVm.TxtTagNum = DeviceNodeId;
                        treeNode.Tag = commandConfigVm;
                    }
                    else if (treeNode.NodeType == NodeType.ObjectNode)
                    {
                        ItemConfigVm itemConfigVm = GetNewItemConfigVm(treeNode.NodeTag);
                        itemConfigVm.Active = true;
                        itemConfigVm.DisplayName = treeNode.Name;
                        itemConfigVm.NodePath = treeNode.NodePath;
                        itemConfigVm.Nodeclass = treeNode.Nodeclass;
                        itemConfigVm.IsStruct = true;
                        itemConfigVm.Id = treeNode.Id;
                        treeNode.Tag = itemConfigVm;
                    }
                    break;
            }
        }
        /// <summary>
        /// 根据配置类创建一个设备树节点（Item）
        /// </summary>
        /// <param name="itemConfig"></param>
        /// <returns></returns>
        private TreeNodeModel CreateTreeNodeFromItemConfig(ItemConfig itemConfig)
        {
            // The stored id becomes the node id, so FillDeviceTree can rebuild nesting from
            // NodePath values.
            TreeNodeModel itemNode = new TreeNodeModel(itemConfig.Id);
            itemNode.NodeType = NodeType.ItemNode;
            itemNode.Tag = ConfigToViewModel(itemConfig);
            itemNode.Name = itemConfig.DisplayName;
            itemNode.Nodeclass = itemConfig.Nodeclass;
            itemNode.IconPath = GetImageSourceByNodeClass(itemConfig.Nodeclass);
            // Method items lose their view model, so GetItemConfigs does not write them back on
            // save.
            if (itemNode.Nodeclass == NodeClass.Method)
            {
                itemNode.Tag = null;
            }
            itemNode.IsExpanded = true;
            itemNode.NodePath = itemConfig.NodePath;
            AddDeviceNodeEvent(itemNode);
            return itemNode;
        }
        /// <summary>
        /// 根据配置类创建一个设备树节点（SubscriptionConfig）
        /// </summary>
        /// <param name="subscription"></param>
        /// <returns></returns>
        private TreeNodeModel CreateTreeNodeFromSubscription(SubscriptionConfig subscription)
        {
            TreeNodeModel subscriptionNode = new TreeNodeModel(subscription.Id);
            subscriptionNode.NodeType = NodeType.SubscribeNode;
            subscriptionNode.Tag = ConfigToViewModel(subscription);
            // An empty display name is shown as the localized unnamed subscription label.
            subscriptionNode.Name = subscription.DisplayName.Equals("") || string.IsNullOrEmpty(subscription.DisplayName) ? LangDeviceConfig["UnnamedSubscription"] : subscription.DisplayName;
            subscriptionNode.IconPath = ImagesDic.GetValueOrDefault("folder_open.png");
            subscriptionNode.IsExpanded = true;
            AddDeviceNodeEvent(subscriptionNode);
            return subscriptionNode;
        }
        /// <summary>
        /// 根据配置类创建一个设备树节点（CommandConfig）
        /// </summary>
        /// <param name="commandConfig"></param>
        /// <returns></returns>
        private TreeNodeModel CreateTreeNodeFromCommandConfig(CommandConfig commandConfig)
        {
            // Commands use the command icon set and keep their stored id and NodePath for nesting.
            TreeNodeModel commandNode = new TreeNodeModel(commandConfig.Id);
            commandNode.NodeType = NodeType.CommandNode;
            commandNode.Tag = CommandConfigToViewModel(commandConfig);
            commandNode.Name = commandConfig.DisplayName;
            commandNode.Nodeclass = commandConfig.Nodeclass;
            commandNode.IconPath = GetCommandImageByNodeClass(commandConfig.Nodeclass);
            commandNode.IsExpanded = true;
            commandNode.NodePath = commandConfig.NodePath;
            AddDeviceNodeEvent(commandNode);
            return commandNode;
        }
        /// <summary>
        /// 将nodeModels节点集合根据内部的相互Nodepath关系从数组中移动到父节点上
        /// </summary>
        /// <param name="nodeModels"></param>
        private void SetAllNodesToParentNodes(ObservableCollection<TreeNodeModel> nodeModels)
        {
            // Walks the flat list from the end and moves each node under the list node whose Id
            // equals its NodePath. Insert at 0 combined with the backward walk keeps the original
            // order. Example: [S(1), A(2, NodePath 1), B(3, NodePath 1)] leaves [S] with children
            // A, B.
            for (int i = nodeModels.Count - 1; i >= 0; i--)
            {
                var itemNode = nodeModels[i];
                // Only nodes still in the flat list are searched. A node whose NodePath matches no
                // id there stays at the top level.
                TreeNodeModel nodeModel = nodeModels.FirstOrDefault(s => s.Id == itemNode.NodePath);
                if (nodeModel != null)
                {
                    itemNode.Parent = nodeModel;
                    nodeModel.ChildrenNodes.Insert(0, itemNode);
                    nodeModels.RemoveAt(i);
                }
            }
        }
        /// <summary>
        /// 根据子节点的数量，渲染父节点是否的Icon
        /// </summary>
        /// <param name="treeNode"></param>
        private void SetFolderNodeImageByChild(TreeNodeModel treeNode)
        {
            // The server root, the command root and subscription nodes keep their icons. Any other
            // node shows an open folder when it has children and a closed folder otherwise.
            if (treeNode.NodeType != NodeType.ServerParentNode && treeNode.NodeType != NodeType.DeviceCommandParentNode && treeNode.NodeType != NodeType.SubscribeNode)
            {
                if (treeNode.ChildrenNodes.Count > 0)
                {
                    treeNode.IconPath = ImagesDic.GetValueOrDefault("folder_open.png");
                }
                else
                {
                    treeNode.IconPath = ImagesDic.GetValueOrDefault("folder_closed.png");
                }
            }
        }
        /// <summary>
        /// 根据树节点的配置类型设置节点对应的图片类型
        /// </summary>
        /// <param name="treeNode"></param>
        /// <returns></returns>
        private ImageSource GetDeviceNodeImageByNodeType(TreeNodeModel treeNode)
        {
            // EmptyNode placeholders and unknown types get no icon, and subscription icons follow
            // IsExpanded.
            switch (treeNode.NodeType)
            {
                case NodeType.ItemNode:
                    return GetImageSourceByNodeClass(treeNode.Nodeclass);
                case NodeType.CommandNode:
                    return GetCommandImageByNodeClass(treeNode.Nodeclass);
                case NodeType.SubscribeNode:
                    if (treeNode.IsExpanded)
                    {
                        return ImagesDic.GetValueOrDefault("folder_open.png");
                    }
                    else
                    {
                        return ImagesDic.GetValueOrDefault("folder_closed.png");
                    }
                case NodeType.EmptyNode:
                    return null;
                case NodeType.ServerParentNode:
                    return ImagesDic.GetValueOrDefault("folder_closed.png");
                case NodeType.DeviceSubscribeParentNode:
                    return ImagesDic.GetValueOrDefault("folder_closed.png");
                case NodeType.DeviceCommandParentNode:
                    return ImagesDic.GetValueOrDefault("folder_closed.png");
                case NodeType.ObjectFileParentNode:
                    return ImagesDic.GetValueOrDefault("folder_closed.png");
                case NodeType.ObjectFileNode:
                    return ImagesDic.GetValueOrDefault("folder_closed.png");
                case NodeType.ObjectNode:
                    return GetImageSourceByNodeClass(treeNode.Nodeclass);
                default:
                    break;
            }
            return null;
        }
        /// <summary>
        /// 根据树节点的配置类型创建一个subscription配置类
        /// </summary>
        /// <param name="treeNode"></param>
        /// <returns></returns>
        private SubscriptionConfig GetSubscriptionFromTreeNode(TreeNodeModel treeNode)
        {
            // Returns null when the node carries no SubscriptionConfigVm. The mapped config takes
            // the tree node's id, and its items are replaced by the subtree as flattened by
            // GetItemConfigs.
            if (treeNode.Tag is SubscriptionConfigVm subscriptionConfigVm)
            {
                SubscriptionConfig subscriptionConfig = ViewModelToConfig(subscriptionConfigVm);
                subscriptionConfig.Id = treeNode.Id;
                subscriptionConfig.Items.Clear();
                ObservableCollection<ItemConfig> itemConfigs = GetItemConfigs(treeNode.ChildrenNodes);
                subscriptionConfig.Items.AddRange(itemConfigs.ToList());
                return subscriptionConfig;
            }
            return null;
        }
        /// <summary>
        /// 根据树节点的配置类型创建一个ItemConfig配置类的集合
        /// </summary>
        /// <param name="treeNodes"></param>
        /// <returns></returns>
        private ObservableCollection<ItemConfig> GetItemConfigs(ObservableCollection<TreeNodeModel> treeNodes)
        {
            // Flattens the subtree depth first into one list. Nesting survives only through each
            // item's NodePath, which is refreshed from the tree before mapping.
            ObservableCollection<ItemConfig> itemConfigs = new ObservableCollection<ItemConfig>();
            bool IsStruct = false;
            foreach (var itemNode in treeNodes)
            {
                if (itemNode.Tag is ItemConfigVm itemConfigVm)
                {
                    itemConfigVm.NodePath = itemNode.NodePath;
                    IsStruct = itemConfigVm.IsStruct;
                    itemConfigs.Add(ViewModelToConfig(itemConfigVm));
                }
                // IsStruct holds the flag of the last item view model seen. Children of a struct
                // item are left out, and so are the children of a node without an item view model
                // that follows a struct.
                if (itemNode.ChildrenNodes.Count > 0 && !IsStruct)
                {
                    itemConfigs.AddRange(GetItemConfigs(itemNode.ChildrenNodes));
                }
            }
            return itemConfigs;
        }
        /// <summary>
        /// 根据树节点的配置类型创建一个CommandConfig配置类的集合
        /// </summary>
        /// <param name="treeNodes"></param>
        /// <returns></returns>
        private ObservableCollection<CommandConfig> GetCommandConfigs(ObservableCollection<TreeNodeModel> treeNodes)
        {
            ObservableCollection<CommandConfig> commandConfigs = new ObservableCollection<CommandConfig>();
            // Commands are flattened the same way, but all descendants are always included, and
            // each view model's NodePath is refreshed first.
            foreach (var node in treeNodes)
            {
                if (node.Tag is CommandConfigVm commandConfigVm)
                {
                    commandConfigVm.NodePath = node.NodePath;
                    commandConfigs.Add(ViewModelToCommandConfig(commandConfigVm));
                }
                if (node.ChildrenNodes.Count > 0)
                {
                    commandConfigs.AddRange(GetCommandConfigs(node.ChildrenNodes));
                }
            }
            return commandConfigs;
        }
        /// <summary>
        /// 移除树结构所有节点的事件
        /// </summary>
        /// <param name="nodeModels"></param>
        /// <param name="isServerNodes"></param>
        private void ClearTreeNodes(ObservableCollection<TreeNodeModel> nodeModels, bool isServerNodes)
        {
            // Detaches handlers recursively but leaves the collections intact, so callers clear
            // them afterwards. The flag picks the server or the device handler set.
            if (isServerNodes)
            {
                foreach (var subNode in nodeModels)
                {
                    RemoveServerNodeEvent(subNode);
                    if (subNode.ChildrenNodes.Count > 0)
                    {
                        ClearTreeNodes(subNode.ChildrenNodes, isServerNodes);
                    }
                }
            }
            else
            {
                foreach (var subNode in nodeModels)
                {
                    RemoveDeviceNodeEvent(subNode);
                    if (subNode.ChildrenNodes.Count > 0)
                    {
                        ClearTreeNodes(subNode.ChildrenNodes, isServerNodes);
                    }
                }
            }
        }
        /// <summary>
        /// 重置树节点的ID
        /// </summary>
        /// <param name="treeNode"></param>
        private void SetTreeNodesIdAndNodePath(TreeNodeModel treeNode)
        {
            // Renumbers in pre-order: a node takes the next counter value before its children, so
            // each child's NodePath is its parent's new id. Example: with the counter at 3, a
            // subscription becomes 4 and its two items become 5 and 6, both with NodePath 4. A
            // node without a parent keeps its old NodePath.
            treeNode.Id = DeviceNodeId;
            if (treeNode.Parent != null)
            {
                treeNode.NodePath = treeNode.Parent.Id;
            }
            // The view model in Tag is synced so saving writes the new numbering; commands also
            // take the id as CmdNum.
            if (treeNode.Tag is ItemConfigVm itemConfig)
            {
                itemConfig.Id = treeNode.Id;
                itemConfig.NodePath = treeNode.NodePath;
            }
            else if (treeNode.Tag is CommandConfigVm commandConfig)
            {
                commandConfig.Id = treeNode.Id;
                commandConfig.NodePath = treeNode.NodePath;
                commandConfig.CmdNum = treeNode.Id;
            }
            else if (treeNode.Tag is SubscriptionConfigVm subscriptionConfig)
            {
                subscriptionConfig.Id = treeNode.Id;
            }
            if (treeNode.ChildrenNodes.Count > 0)
            {
                foreach (var node in treeNode.ChildrenNodes)
                {
                    SetTreeNodesIdAndNodePath(node);
                }
            }
        }
        /// <summary>
        /// 移除指定根节点所有为全选的子节点
        /// </summary>
        /// <param name="treeNode"></param>
        public void RemoveAllCheckChildNodes(TreeNodeModel treeNode)
        {
            // Removes the checked children of this node, then recurses into the children that
            // remain. Partly checked (null) children are kept and searched deeper, and the node
            // itself is never removed.
            if (treeNode.ChildrenNodes.Count > 0)
            {
                // The checked children are copied into a list first, because removing from
                // ChildrenNodes while enumerating it would throw.
                List<TreeNodeModel> treeNodes = (from item in treeNode.ChildrenNodes
                                                 where item.IsChecked == true
                                                 select item).ToList();

                if (treeNodes.Count > 0)
                {
                    foreach (var item in treeNodes)
                    {
                        // If the removed node was selected, the selection is cleared and the
                        // editor falls back to the empty view. Nodes are compared by Id.
                        if (SelectDeviceNode != null && SelectDeviceNode.Id == item.Id)
                        {
                            SelectDeviceNode = null;
                            CurrentContent = _emptyItemView;
                        }
                        // Handlers are detached before removal so the node cannot update the
                        // buttons after it leaves the tree.
                        RemoveDeviceNodeEvent(item);
                        treeNode.ChildrenNodes.Remove(item);
                    }
                }
                foreach (var item in treeNode.ChildrenNodes)
                {
                    RemoveAllCheckChildNodes(item);
                }
            }
        }

        #endregion
    }
}
