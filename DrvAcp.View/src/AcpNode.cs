/*
 * Wraps query nodes in a tree whose nodes link both to their children and to their parent. Build a
 * tree by calling AsRoot and then AddChild on each node. Only the Children collection raises
 * change notifications; the Content and Parent properties do not.
 */
using acp_idl.PlcAccess;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;

namespace Scada.Comm.Drivers.DrvAcp.View
{
    public class AcpNode : ObservableObject
    {
        // 节点内容
        public VarQueryNode Content { get; set; }

        // 子节点列表
        public ObservableCollection<AcpNode> Children { get; set; } = new ObservableCollection<AcpNode>();

        // 父节点
        public AcpNode Parent { get; set; }

        // 添加子节点
        public void AddChild(VarQueryNode childContent)
        {
            // Setting Parent to this lets code walk from any node back up to the root.
            AcpNode child = new AcpNode { Content = childContent, Parent = this };
            Children.Add(child);
        }

        // 创建键为根节点
        public static AcpNode AsRoot()
        {
            // The root's content is a synthetic node of type Root named "root".
            var rootCont = new VarQueryNode { NodeType = VarQueryNodeType.Root, NodeName = "root" };
            return new AcpNode
            {
                Parent = null,
                Content = rootCont
            };
        }

    }
}
