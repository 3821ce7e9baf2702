/*
 * Declares deployment operations on a live instance: setting up the agent client, loading
 * deployment config, applying changes from a deployment form, and finding the instance for a tree
 * node.
 */
using Scada.Admin.App.Code;
using System.Windows.Forms;

namespace SelroTor.Interfaces
{
    public interface IDeployCore
    {
        void InitAgentClient(LiveInstance liveInstance);
        void LoadDeploymentConfig();
        void HandleDeploymentChanges(IDeploymentForm deploymentForm, LiveInstance liveInstance);
        bool FindInstanceForDeploy(System.Windows.Forms.TreeNode treeNode, out System.Windows.Forms.TreeNode instanceNode, out Scada.Admin.App.Code.LiveInstance liveInstance);
    }
}
