// Stand-in for the base SCADA platform's admin program: its main form, reduced to the project tree and the
// deployment commands the IDE reuses.
using System.Reflection;
using Scada.Admin.Project;
using Scada.Comm.Config;
using Scada.Comm.Devices;
using Scada.Comm.Drivers;
using Scada.CustomDataExt.Models;
using Scada.Data.Entities;
using Scada.Data.Models;
using Scada.Data.Tables;
using Scada.Forms;

namespace Scada.Admin.App.Forms
{
    /// <summary>
    /// The main form. It is not shown: the IDE hosts ProjectTree and calls the deployment handlers.
    /// </summary>
    public class FrmMain : Form
    {
        private readonly AppData appData;

        public FrmMain(AppData appData)
        {
            this.appData = appData;
            ProjectTree = new TreeView { Dock = DockStyle.Fill };
            ProjectTree.NodeMouseDoubleClick += ProjectTree_NodeMouseDoubleClick;
            ProjectTree.NodeMouseClick += (_, e) => ProjectTree.SelectedNode = e.Node;
            // The node menu; the IDE may add items, each available for the nodes it serves.
            ContextMenuStrip nodeMenu = new();
            ToolStripItem createChannelsItem = nodeMenu.Items.Add("Create channels", null, (_, _) => CreateChannels(ProjectTree.SelectedNode));
            nodeMenu.Opening += (_, e) =>
            {
                createChannelsItem.Available = IsDeviceNode(ProjectTree.SelectedNode, out LineConfig _, out DeviceConfig _);
                e.Cancel = !nodeMenu.Items.Cast<ToolStripItem>().Any(item => item.Available);
            };
            ProjectTree.ContextMenuStrip = nodeMenu;
            ProjectTree.HandleCreated += ProjectTree_HandleCreated;
            appData.ProjectChanged += (_, _) => FillProjectTree();
            FillProjectTree();
        }

        /// <summary>
        /// The open project: its views and its communication lines with their devices. Each node's Tag is a
        /// TreeNodeTag whose RelatedObject is the ViewMeta, LineConfig or DeviceConfig. Double-clicking a
        /// device shows its driver's properties; the IDE opens view nodes itself by handling
        /// NodeMouseDoubleClick of this tree.
        /// </summary>
        public TreeView ProjectTree { get; }

        private void FillProjectTree()
        {
            ProjectTree.BeginUpdate();
            ProjectTree.Nodes.Clear();
            ScadaProject project = appData.CurrentProject;

            if (project != null)
            {
                TreeNode projectNode = ProjectTree.Nodes.Add(project.Name);
                AddViewNodes(projectNode.Nodes.Add("Views").Nodes, project.Views.Load(), null);
                TreeNode commNode = projectNode.Nodes.Add("Communicator");

                foreach (LineConfig lineConfig in project.LoadCommLines())
                {
                    TreeNode lineNode = AddNode(commNode.Nodes, $"[{lineConfig.CommLineNum}] {lineConfig.Name}", lineConfig);

                    foreach (DeviceConfig deviceConfig in lineConfig.DevicePolling)
                        AddNode(lineNode.Nodes, $"[{deviceConfig.DeviceNum}] {deviceConfig.Name}", deviceConfig);
                }

                projectNode.ExpandAll();
            }

            ProjectTree.EndUpdate();
        }

        private static void AddViewNodes(TreeNodeCollection nodes, List<ViewMeta> views, Guid? parentId)
        {
            foreach (ViewMeta meta in views.Where(v => v.ParentId == parentId))
                AddViewNodes(AddNode(nodes, meta.Name, meta).Nodes, views, meta.Id);
        }

        private static TreeNode AddNode(TreeNodeCollection nodes, string text, object relatedObject)
        {
            TreeNode node = nodes.Add(text);
            node.Tag = new TreeNodeTag { RelatedObject = relatedObject };
            return node;
        }

        private void ProjectTree_HandleCreated(object sender, EventArgs e)
        {
            // The tree is created when the main window showing it loads.
            ProjectTree.HandleCreated -= ProjectTree_HandleCreated;
            appData.EventAggregator.OnMainFormLoaded(this);
        }

        private void ProjectTree_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (IsDeviceNode(e.Node, out LineConfig lineConfig, out DeviceConfig deviceConfig))
                ShowDeviceProperties(lineConfig, deviceConfig);
        }

        private static bool IsDeviceNode(TreeNode node, out LineConfig lineConfig, out DeviceConfig deviceConfig)
        {
            deviceConfig = (node?.Tag as TreeNodeTag)?.RelatedObject as DeviceConfig;
            lineConfig = (node?.Parent?.Tag as TreeNodeTag)?.RelatedObject as LineConfig;
            return deviceConfig != null && lineConfig != null;
        }

        /// <summary>
        /// Creates the view of the line's driver from {Driver}.View.dll in the library directory, with the
        /// project's communicator directories.
        /// </summary>
        private DeviceView CreateDeviceView(LineConfig lineConfig, DeviceConfig deviceConfig)
        {
            Assembly assembly = Assembly.LoadFrom(Path.Combine(appData.AppDirs.LibDir, lineConfig.Driver + ".View.dll"));
            Type type = assembly.GetTypes().First(t => t.IsSubclassOf(typeof(DriverView)) && !t.IsAbstract);
            var driverView = (DriverView)Activator.CreateInstance(type, true);
            driverView.AppDirs = appData.CurrentProject.CommDirs;
            return driverView.CreateDeviceView(lineConfig, deviceConfig);
        }

        /// <summary>
        /// Adds to the channel table the channels the device's view proposes and that the device does not have
        /// yet, maps their tags to them in the communicator's configuration, and gives the device the view's
        /// polling options when it has none.
        /// </summary>
        private void CreateChannels(TreeNode node)
        {
            if (!IsDeviceNode(node, out LineConfig lineConfig, out DeviceConfig deviceConfig))
                return;

            try
            {
                ScadaProject project = appData.CurrentProject;
                DeviceView deviceView = CreateDeviceView(lineConfig, deviceConfig);
                ICollection<CnlPrototype> prototypes = deviceView?.GetCnlPrototypes() ?? [];
                BaseTable<Cnl> cnlTable = project.ConfigDatabase.CnlTable;
                int cnlNum = cnlTable.Count > 0 ? cnlTable.Max(c => c.CnlNum) + 1 : 1;
                Dictionary<string, int> cnls = [];
                int created = 0;

                foreach (CnlPrototype prototype in prototypes.Where(p => p.Active))
                {
                    string tagCode = prototype.TagCode ?? prototype.Code;
                    if (cnlTable.Any(c => c.DeviceNum == deviceConfig.DeviceNum && c.TagCode == tagCode &&
                        c.CnlTypeID == prototype.CnlTypeID))
                        continue;

                    cnlTable.Add(new Cnl
                    {
                        CnlNum = cnlNum,
                        Name = prototype.Name,
                        CnlTypeID = prototype.CnlTypeID,
                        DataTypeID = prototype.DataTypeID,
                        DataLen = prototype.DataLen,
                        DeviceNum = deviceConfig.DeviceNum,
                        TagCode = tagCode
                    });

                    // An output channel may share its input's tag code; the tag maps to the input.
                    if (prototype.TagCode != null && prototype.CnlTypeID != KnownCnlTypes.Output)
                        cnls[prototype.TagCode] = cnlNum;

                    cnlNum += Math.Max(prototype.DataLen ?? 1, 1);
                    created++;
                }

                project.ConfigDatabase.SaveCnlTable(project.ConfigDatabaseFile);
                project.SaveDeviceCnls(deviceConfig.DeviceNum, cnls,
                    deviceView?.GetPollingOptions() ?? PollingOptions.CreateWithDefaultDelay());
                appData.EventAggregator.OnDataTableSaved(this, "Cnl");
                MessageBox.Show($"{created} channels created for the device {deviceConfig.Name}.", Text);
            }
            catch (Exception ex)
            {
                ShowError(ex, "Error creating the channels of the device " + deviceConfig.Name);
            }
        }

        /// <summary>
        /// Shows the device's properties through its driver's view; they edit the project's communicator
        /// configuration.
        /// </summary>
        private void ShowDeviceProperties(LineConfig lineConfig, DeviceConfig deviceConfig)
        {
            try
            {
                DeviceView deviceView = CreateDeviceView(lineConfig, deviceConfig);

                if (deviceView != null && deviceView.CanShowProperties)
                    deviceView.ShowProperties();
                else
                    MessageBox.Show($"The device {deviceConfig.Name} has no properties.", Text);
            }
            catch (Exception ex)
            {
                ShowError(ex, "Error showing the properties of the device " + deviceConfig.Name);
            }
        }

        private void ShowError(Exception ex, string text)
        {
            ScadaUiUtils.HandleError(appData.ErrLog, ex, text);
            ScadaUiUtils.ShowError(ScadaUtils.BuildErrorMessage(ex, text));
        }

        /// <summary>
        /// Chooses the deployment profile: the local instance directory.
        /// </summary>
        public void miDeployInstanceProfile_Click(object sender, EventArgs e)
        {
            using FolderBrowserDialog dialog = new() { SelectedPath = appData.AppConfig.InstanceDir ?? "" };

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                appData.AppConfig.InstanceDir = dialog.SelectedPath;
                appData.SaveConfig();
            }
        }

        /// <summary>
        /// Copies the instance's configuration into the project and opens it again.
        /// </summary>
        public void miDeployDownloadConfig_Click(object sender, EventArgs e) => TransferConfig(false);

        /// <summary>
        /// Copies the project's configuration to the instance.
        /// </summary>
        public void miDeployUploadConfig_Click(object sender, EventArgs e) => TransferConfig(true);

        /// <summary>
        /// Copies the configuration database, the views, the communicator's and server's configuration and
        /// the web's settings between the project and the instance directory, where the web reads
        /// ScadaWeb/appsettings.json, ScadaWeb/Config and ScadaWeb/Views, the communicator ScadaComm/Config
        /// and the server ScadaServer/Config.
        /// </summary>
        private void TransferConfig(bool upload)
        {
            ScadaProject project = appData.CurrentProject;

            if (project == null)
                return;

            if (string.IsNullOrEmpty(appData.AppConfig.InstanceDir))
                miDeployInstanceProfile_Click(null, null);

            string instanceDir = appData.AppConfig.InstanceDir;

            if (string.IsNullOrEmpty(instanceDir))
                return;

            (string ProjectPath, string InstancePath)[] paths =
            [
                (project.ConfigDatabaseFile, Path.Combine(instanceDir, "ScadaWeb", "Config", ConfigDatabase.DefaultFileName)),
                (project.Views.ViewDir, Path.Combine(instanceDir, "ScadaWeb", "Views")),
                (project.CommDirs.ConfigDir, Path.Combine(instanceDir, "ScadaComm", "Config")),
                (project.ServerConfigDir, Path.Combine(instanceDir, "ScadaServer", "Config")),
                (Path.Combine(project.WebDir, "appsettings.json"), Path.Combine(instanceDir, "ScadaWeb", "appsettings.json")),
                (Path.Combine(project.WebDir, "Config", "BridavelApplictionOptionConfig.json"),
                    Path.Combine(instanceDir, "ScadaWeb", "Config", "BridavelApplictionOptionConfig.json"))
            ];

            try
            {
                foreach (var (projectPath, instancePath) in paths)
                {
                    if (upload)
                        Copy(projectPath, instancePath);
                    else
                        Copy(instancePath, projectPath);
                }

                if (!upload)
                    appData.OpenProject(project.FileName);

                MessageBox.Show((upload ? "Configuration uploaded to " : "Configuration downloaded from ") + instanceDir, Text);
            }
            catch (Exception ex)
            {
                ShowError(ex, upload ? "Error uploading the configuration" : "Error downloading the configuration");
            }
        }

        /// <summary>
        /// Copies a file, or a directory with its subdirectories, replacing existing files; a missing
        /// source copies nothing.
        /// </summary>
        private static void Copy(string source, string dest)
        {
            if (File.Exists(source))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(dest));
                File.Copy(source, dest, true);
            }
            else if (Directory.Exists(source))
            {
                foreach (string fileName in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
                    Copy(fileName, Path.Combine(dest, Path.GetRelativePath(source, fileName)));
            }
        }
    }
}
