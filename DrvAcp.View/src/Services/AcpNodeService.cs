/*
 * Fills an AcpNode tree by asking an AcpClientHelper for the children of folder and structure
 * nodes and descending into them.
 */
using acp_idl.PlcAccess;
using Scada.Comm.Drivers.DrvAcp.Common;
using Scada.Comm.Drivers.DrvAcp.View.Models;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Scada.Comm.Drivers.DrvAcp.View.Services
{
    internal class AcpNodeService
    {
        public async Task<AcpNode?> LoadAcpTreeAsync(string deviceId)
        {
            var client = new AcpClientHelper(new ACPConnectionOptions());
            AcpNode root = AcpNode.AsRoot();

            

            return root;
        }
        /// <summary>
        /// Returns at once for a null node or for any node type other than Folder or Structure.
        /// Otherwise it adds the children that GetVar returns for NodeName and recurses into each
        /// one, so leaf nodes end the recursion.
        /// </summary>
        void LoadNode(AcpNode node,ref AcpClientHelper client)
        {
            
            if (!new VarQueryNodeType?[] { VarQueryNodeType.Folder, VarQueryNodeType.Structure }
.Contains(node?.Content?.NodeType)) return;
            var result = client.GetVar(node.Content.NodeName);
            result.ForEach(x => { node.AddChild(x); });
            foreach (AcpNode chNode in node.Children)
            {
                LoadNode(chNode, ref client);
            }
        }
    }
}
