/*
 * Walks the address space below one Object node and collects the Variable nodes found there, each
 * with its path of names relative to that node. Both public methods share the same depth-limited
 * recursion over BrowseChildren, which gathers the Object and Variable children of a node across
 * continuation points. BrowseVariableNodesWithMeta then adds one batched Read of each variable's
 * DataType, ValueRank and ArrayDimensions to describe its type. Object nodes are browsed at most
 * once per call, keyed by their node id text, so reference cycles end the walk.
 */
using Opc.Ua;
using Opc.Ua.Client;
using Scada.Comm.Drivers.DrvOpcUa.Logic.models;

namespace Scada.Comm.Drivers.DrvOpcUa.Logic.Services
{
    internal static class UaBrowseHelper
    {
        /// <summary>
        /// Move under the object node, find child variable nodes level by level (no path strings needed). 
        /// </summary>
        /// <param name="session">Open session</param>
        /// <param name="objectNodeId">e.g. "ns=2;s=Face2" must be an Object node</param>
        /// <param name="depth">0..n = levels below; -1 = unlimited (default: 3)</param>
        /// <returns>(NodeId, pathSegments) – pathSegments  is an array starting after the object itself</returns>
        public static List<(string NodeId, string[] Path)> BrowseVariableNodes(
            ISession session,
            string objectNodeId,
            int depth)
        {
            var result = new List<(string, string[])>();
            // Visited keys are NodeId strings compared exactly, as node ids are case-sensitive.
            var visited = new HashSet<string>(StringComparer.Ordinal);

            // Any negative depth lifts the limit, not only -1.
            bool unlimited = depth < 0;

            // Only Object children are descended into; Variable children are recorded, but their
            // own children are not browsed. With depth 1, a Variable directly under the start node
            // gets a one-name path. An Object child is entered with remainingDepth 0, so its
            // Variables get two-name paths. Objects inside that child are not entered.
            void Recurse(NodeId parent, List<string> prefix, int remainingDepth)
            {
                // avoid loops
                string parentKey = parent.ToString();
                // The start node is marked as well, so a reference leading back to it is not
                // browsed again. Variables are not marked, so a Variable reached through two
                // different Objects is listed once for each path.
                if (!visited.Add(parentKey)) return;

                foreach (var rd in BrowseChildren(session, parent))
                {
                    var childId = (NodeId)rd.NodeId;
                    // The path segment falls back from browse name to display text to the raw node
                    // id text, so every segment is non-null.
                    string name = rd.BrowseName?.Name ?? rd.DisplayName?.Text ?? childId.ToString();

                    if (rd.NodeClass == NodeClass.Variable)
                    {
                        // Copying the prefix keeps sibling paths independent; appending to the
                        // shared list would carry names from one branch into another.
                        var newPrefix = new List<string>(prefix) { name };
                        result.Add((childId.ToString(), newPrefix.ToArray()));
                    }
                    else if (rd.NodeClass == NodeClass.Object)
                    {
                        if (unlimited || remainingDepth > 0)
                        {
                            var newPrefix = new List<string>(prefix) { name };
                            Recurse(childId, newPrefix, unlimited ? -1 : (remainingDepth - 1));
                        }
                    }
                }
            }

            // Starting from the children of this object, the paths do not include the object itself.
            Recurse(new NodeId(objectNodeId), new List<string>(), depth);
            return result;
        }

        public static List<(string NodeId, string[] Path, VarTypeMeta Meta)> BrowseVariableNodesWithMeta(
    ISession session, string objectNodeId, int depth)
        {
            // Unlike BrowseVariableNodes, this method checks its input; a blank or whitespace id
            // also raises ArgumentNullException.
            if (session == null) throw new ArgumentNullException(nameof(session));
            if (string.IsNullOrWhiteSpace(objectNodeId))
                throw new ArgumentNullException(nameof(objectNodeId));

            var tuples = new List<(NodeId, string[])>();
            var visited = new HashSet<string>(StringComparer.Ordinal);
            bool unlimited = depth < 0;

            void Recurse(NodeId parent, List<string> prefix, int remainingDepth)
            {
                string parentKey = parent.ToString();
                if (!visited.Add(parentKey)) return;

                foreach (var rd in BrowseChildren(session, parent))
                {
                    var childId = (NodeId)rd.NodeId;
                    string name = rd.BrowseName?.Name ?? rd.DisplayName?.Text ?? childId.ToString();

                    if (rd.NodeClass == NodeClass.Variable)
                    {
                        var newPrefix = new List<string>(prefix) { name };
                        tuples.Add((childId, newPrefix.ToArray()));
                    }
                    else if (rd.NodeClass == NodeClass.Object)
                    {
                        if (unlimited || remainingDepth > 0)
                        {
                            var newPrefix = new List<string>(prefix) { name };
                            Recurse(childId, newPrefix, unlimited ? -1 : (remainingDepth - 1));
                        }
                    }
                }
            }

            Recurse(new NodeId(objectNodeId), new List<string>(), depth);

            // Returning here means no Read is sent to the server when there are no variables.
            if (tuples.Count == 0) return new List<(string, string[], VarTypeMeta)>();

            // 2) group read: DataType, ValueRank, ArrayDimensions
            var toRead = new ReadValueIdCollection();
            // Three reads are added per variable in a fixed order, so the results for tuple i sit
            // at i*3, i*3+1 and i*3+2. For example, the second variable (i = 1) uses results 3, 4
            // and 5.
            foreach (var t in tuples)
            {
                var nid = t.Item1;
                toRead.Add(new ReadValueId { NodeId = nid, AttributeId = Attributes.DataType });
                toRead.Add(new ReadValueId { NodeId = nid, AttributeId = Attributes.ValueRank });
                toRead.Add(new ReadValueId { NodeId = nid, AttributeId = Attributes.ArrayDimensions });
            }

            session.Read(
                null, 0,
                TimestampsToReturn.Neither,
                toRead,
                out DataValueCollection results,
                out _);

            var list = new List<(string, string[], VarTypeMeta)>(tuples.Count);
            for (int i = 0; i < tuples.Count; i++)
            {
                var t = tuples[i];
                var nodeId = t.Item1;
                var path = t.Item2;

                int baseIdx = i * 3;
                var dv0 = results[baseIdx + 0];
                var dv1 = results[baseIdx + 1];
                var dv2 = results[baseIdx + 2];

                // An attribute whose read status is not good, or whose value has another type,
                // keeps its default: NodeId.Null, ValueRanks.Scalar or null dimensions.
                NodeId dataTypeId = NodeId.Null;
                if (StatusCode.IsGood(dv0.StatusCode) && dv0.Value is NodeId nid) dataTypeId = nid;

                int valueRank = ValueRanks.Scalar;
                if (StatusCode.IsGood(dv1.StatusCode) && dv1.Value is int vr) valueRank = vr;

                uint[]? dims = null;
                if (StatusCode.IsGood(dv2.StatusCode) && dv2.Value != null)
                {
                    // Array dimensions may arrive as ReadOnlyList<uint> or as uint[]; any other
                    // shape leaves dims null.
                    switch (dv2.Value)
                    {
                        case ReadOnlyList<uint> rol:
                            dims = rol.ToArray();
                            break;
                        case uint[] arr:
                            dims = arr;
                            break;
                    }
                }

                var builtIn = BuiltInType.Null;
                // A data type id that TypeInfo cannot map leaves BuiltInType.Null; any exception
                // from the lookup is swallowed with the same result.
                if (!NodeId.IsNull(dataTypeId))
                {
                    try { builtIn = TypeInfo.GetBuiltInType(dataTypeId); } catch { /* ignore */ }
                }

                var meta = new VarTypeMeta
                {
                    DataTypeId = dataTypeId,
                    BuiltInType = builtIn,
                    ValueRank = valueRank,
                    ArrayDimensions = dims
                };

                list.Add((nodeId.ToString(), path, meta));
            }

            return list;
        }

        private static IEnumerable<ReferenceDescription> BrowseChildren(ISession session, NodeId parent)
        {
            var list = new List<ReferenceDescription>();

            // maxResultsToReturn 0 sets no client-side limit. The node-class mask keeps Objects
            // and Variables reached through forward hierarchical references, subtypes included.
            session.Browse(
                null, null, parent,
                maxResultsToReturn: 0,
                browseDirection: BrowseDirection.Forward,
                referenceTypeId: ReferenceTypeIds.HierarchicalReferences,
                includeSubtypes: true,
                (uint)(NodeClass.Object | NodeClass.Variable),
                out var cp,
                out var refs);

            if (refs is { Count: > 0 }) list.AddRange(refs);

            // The server may split the result set. Each continuation point is followed with
            // BrowseNext, without releasing it, until none is returned, so the list holds all
            // children.
            while (cp != null && cp.Length > 0)
            {
                session.BrowseNext(null, false, cp, out cp, out refs);
                if (refs is { Count: > 0 }) list.AddRange(refs);
            }

            return list;
        }

    }
}
