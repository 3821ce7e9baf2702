/*
 * Kinds of tree nodes, stored in TreeNodeModel.NodeType and passed to its copying methods.
 */
namespace Scada.Comm.Drivers.DrvAcp.View.Models;

public enum NodeType
{
    ItemNode,
    CommandNode,
    SubscribeNode,
    EmptyNode,
    ServerParentNode,
    DeviceSubscribeParentNode,
    DeviceCommandParentNode
}
