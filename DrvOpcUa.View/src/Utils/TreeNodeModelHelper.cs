using System.Collections.Generic;
using Scada.Comm.Drivers.DrvOpcUa.View.Models;

namespace Scada.Comm.Drivers.DrvOpcUa.Utils
{
    public static class TreeNodeModelHelper
    {
        /// <summary>
        /// Gets the nodes and all their descendants, each node before its children.
        /// </summary>
        public static IEnumerable<TreeNodeModel> GetAllNodes(IEnumerable<TreeNodeModel> nodes)
        {
            foreach (TreeNodeModel node in nodes)
            {
                yield return node;
                foreach (TreeNodeModel child in GetAllNodes(node.ChildrenNodes))
                    yield return child;
            }
        }
    }
}
