/*
 * Performs batched attribute reads against a session. Each method sends one Read call, covering
 * the distinct node id strings it was given, and keys its results by those ids.
 */
using System.Linq;
using Opc.Ua;
using Opc.Ua.Client;

namespace Scada.Comm.Drivers.DrvOpcUa.Logic.Services
{
    internal static class UaReadHelper
    {
        /// <summary>
        /// Reads the NodeClass attribute and maps each id to whether it is an Object node. Ids with
        /// a non-good status or a non-integer value are left out of the map, so a missing key means
        /// unknown rather than false.
        /// </summary>
        public static Dictionary<string, bool> WarmObjectFlags(
    ISession session,
    IEnumerable<string> nodeIds)
        {
            // Duplicates are read once, so results index i matches ids i; node ids are
            // case-sensitive, so ids differing in case are both read.
            var ids = nodeIds.Distinct(StringComparer.Ordinal).ToList();
            var map = new Dictionary<string, bool>(StringComparer.Ordinal);
            if (ids.Count == 0) return map;

            var toRead = new ReadValueIdCollection();
            foreach (var id in ids)
                toRead.Add(new ReadValueId { NodeId = new NodeId(id), AttributeId = Attributes.NodeClass });

            session.Read(null, 0, TimestampsToReturn.Neither, toRead, out var results, out _);

            for (int i = 0; i < ids.Count; i++)
            {
                var dv = results[i];
                if (!StatusCode.IsGood(dv.StatusCode)) continue;

                if (dv.Value is int bits)
                    map[ids[i]] = bits == (int)NodeClass.Object;
            }
            return map;
        }

        /// <summary>
        /// Batched read of the Value attribute for a list of NodeIds.
        /// </summary>
        public static Dictionary<string, DataValue> ReadValues(
        ISession session,
        IEnumerable<string> nodeIds,
        TimestampsToReturn ttr = TimestampsToReturn.Neither)
        {            
            // Unlike WarmObjectFlags, every distinct id gets an entry holding the DataValue as
            // returned, so callers must check its StatusCode.
            var ids = nodeIds.Distinct(StringComparer.Ordinal).ToList();
            var map = new Dictionary<string, DataValue>(StringComparer.Ordinal);
            if (ids.Count == 0) return map;

            var toRead = new ReadValueIdCollection();
            foreach (var id in ids)
            {
                toRead.Add(new ReadValueId
                {
                    NodeId = new NodeId(id),
                    AttributeId = Attributes.Value
                });
            }

            session.Read(null, 0, ttr, toRead, out var results, out _);

            for (int i = 0; i < ids.Count; i++)
                map[ids[i]] = results[i];

            return map;
        }
    }
}
