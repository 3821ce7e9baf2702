namespace Scada.Comm.Drivers.DrvOpcUa.View
{
    /// <summary>
    /// The server node a tree node shows, as the server's browse described it.
    /// </summary>
    internal class ServerNodeTag
    {
        public ServerNodeTag(ReferenceDescription rd, NamespaceTable namespaceTable)
        {
            ArgumentNullException.ThrowIfNull(rd, nameof(rd));
            NodeId = ExpandedNodeId.ToNodeId(rd.NodeId, namespaceTable);
            NodeIdStr = NodeId.ToString();
            DisplayName = rd.DisplayName.Text;
            NodeClass = rd.NodeClass;
        }

        public NodeId NodeId { get; }
        public string NodeIdStr { get; }
        public string DisplayName { get; }
        public NodeClass NodeClass { get; }

        /// <summary>
        /// Whether the children of the node have been browsed.
        /// </summary>
        public bool IsFilled { get; set; }

        public bool ClassIs(NodeClass nodeClass) => NodeClass == nodeClass;
    }
}
