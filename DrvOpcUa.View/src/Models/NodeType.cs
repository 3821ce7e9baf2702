namespace Scada.Comm.Drivers.DrvOpcUa.View.Models;

/// <summary>
/// Kinds of node used in the server and device trees.
/// </summary>
public enum NodeType
{
    ItemNode,
    CommandNode,
    SubscribeNode,
    EmptyNode,
    ServerParentNode,
    DeviceSubscribeParentNode,
    DeviceCommandParentNode,
    ObjectFileParentNode,
    ObjectFileNode,
    ObjectNode
}
