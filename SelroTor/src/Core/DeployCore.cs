using CommunityToolkit.Mvvm.Messaging;
using QualeNia.AutoRegister;
using QualeNia.AutoRegister.Attributes;
using QualeNia.Messages.ToolMessages;
using QualeNia.Providers;
using Scada.Admin.App;
using Scada.Admin.App.Code;
using SelroTor.Interfaces;
using TreeNode = System.Windows.Forms.TreeNode;

namespace SelroTor.Core;

/// <summary>
/// The deployment profile and instance shown in the status bar. The admin program deploys to one
/// local instance: the instance directory of its configuration.
/// </summary>
[RegisterAsService(Lifetime.Singleton, typeof(IDeployCore))]
public class DeployCore : IDeployCore
{
    private readonly AppData appData;
    private readonly IStatusProvider statusProvider;
    private readonly IMessenger messenger;

    public DeployCore(AppData appData, IStatusProvider statusProvider, IMessenger messenger)
    {
        this.appData = appData;
        this.statusProvider = statusProvider;
        this.messenger = messenger;
    }

    private string InstanceDir => appData.AppConfig.InstanceDir;

    public void InitAgentClient(LiveInstance liveInstance)
    {
        statusProvider.SelectedInstance = string.IsNullOrEmpty(InstanceDir) ? "" : Path.GetFileName(InstanceDir.TrimEnd(Path.DirectorySeparatorChar));
        statusProvider.SelectedInstanceVisible = liveInstance != null && !string.IsNullOrEmpty(InstanceDir);
        messenger.Send(new UpdateAgentClientMessage());
    }

    public void LoadDeploymentConfig()
    {
        statusProvider.SelectedProfile = InstanceDir ?? "";
        statusProvider.SelectedProfileVisible = !string.IsNullOrEmpty(InstanceDir);
    }

    public void HandleDeploymentChanges(IDeploymentForm deploymentForm, LiveInstance liveInstance)
    {
        LoadDeploymentConfig();
        InitAgentClient(liveInstance);
    }

    /// <summary>
    /// The project node at the top of the node's tree stands for the instance, which can be
    /// deployed to once the profile names its directory.
    /// </summary>
    public bool FindInstanceForDeploy(TreeNode treeNode, out TreeNode instanceNode, out LiveInstance liveInstance)
    {
        instanceNode = treeNode;
        while (instanceNode?.Parent != null)
            instanceNode = instanceNode.Parent;
        liveInstance = instanceNode != null && !string.IsNullOrEmpty(InstanceDir) ? new LiveInstance() : null;
        return liveInstance != null;
    }
}
