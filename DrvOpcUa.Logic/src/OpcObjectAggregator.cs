using System.Text.Json;
using Scada.Comm.Devices;
using Scada.Comm.Drivers.DrvOpcUa.Config;
using Scada.Comm.Drivers.DrvOpcUa.Logic.models;
using Scada.Comm.Drivers.DrvOpcUa.Logic.Services;
using Scada.Log;
using Opc.Ua;
using Opc.Ua.Client;

namespace Scada.Comm.Drivers.DrvOpcUa.Logic;

// Purpose: Reads many OPC UA variables under various object roots and returns them as nested JSON
//          keyed by each item's TagCode. Subscription is per-VARIABLE (ResolvedNodeId),
//          not on the root object.
internal sealed class OpcObjectAggregator
{
    /// <summary>
    /// One entry per TagCode. Items that share a TagCode are browsed into the same maps, so a later
    /// root overwrites an earlier leaf at the same DataPath.
    /// </summary>
    private sealed class ObjectEntry
    {
        public string TagCode { get; }
        public string RootNodeId { get; }
        public int Depth { get; set; }

        // Mapping: DataPath -> leaf variable details
        public Dictionary<string, VarLeaf> PathToLeaf { get; } =
            new(StringComparer.OrdinalIgnoreCase);

        // Reverse index: leaf variable NodeId -> multiple DataPaths
        public Dictionary<string, List<string>> VarToPaths { get; } =
            new(StringComparer.Ordinal);

        // JSON-state dictionary (hierarchical key bracket)
        public Dictionary<string, object> State { get; } =
            new(StringComparer.OrdinalIgnoreCase);

        public ObjectEntry(string tagCode, string rootNodeId, int depth)
        {
            TagCode = tagCode;
            RootNodeId = rootNodeId;
            Depth = depth;
        }
    }

    private sealed record VarLeaf(string VarNodeId, VarTypeMeta TypeMeta);

    private readonly ILog _log;
    private readonly Scada.Comm.Devices.DeviceData _deviceData;

    private int _initOnce;
    private readonly UaSubscriptionHelper _subHelper;

    // Keyed by tagCode
    private readonly Dictionary<string, ObjectEntry> _objects =
        new(StringComparer.OrdinalIgnoreCase);

    public OpcObjectAggregator(Scada.Comm.Devices.DeviceData deviceData, ILog log)
    {
        _deviceData = deviceData ?? throw new ArgumentNullException(nameof(deviceData));
        _log = log ?? throw new ArgumentNullException(nameof(log));

        _subHelper = new UaSubscriptionHelper(log);
    }

    /// <summary>
    /// This only changes an entry that wiring already created. Unknown tag codes are ignored, and
    /// the new depth takes effect only on a later wiring after Reset.
    /// </summary>
    public void SetObjectDepth(string objectTagCode, int depth)
    {
        if (_objects.TryGetValue(objectTagCode, out var entry))
            entry.Depth = depth;
    }

    public bool HasObjectByTagCode(string objTagCode) => _objects.ContainsKey(objTagCode);

    // Builds the object map from config once and subscribes all variables under all objects.
    public void EnsureWiring(ISession session, OpcDeviceConfig config)
    {
        if (session == null || config == null) return;
        // Only the first caller wires. The catch sets the flag back to 0 so a failed attempt can
        // be retried.
        if (Interlocked.Exchange(ref _initOnce, 1) != 0) return;

        try
        {
            // 1) Collect active items with NodeID
            var allItems = config
                .AllSubscriptions
                .SelectMany(s => s.Items)
                .Where(it => it.Active && !string.IsNullOrWhiteSpace(it.NodeID))
                .ToList();

            // 2) Warm-check which uniq NodeIDs are Object
            var uniqRoots = allItems.Select(it => it.NodeID).Distinct(StringComparer.Ordinal).ToList();
            var objMap = UaReadHelper.WarmObjectFlags(session, uniqRoots);

            // 3) Recursive browse variable and mapping
            var dyn = new HashSet<string>(StringComparer.Ordinal);

            foreach (var it in allItems)
            {
                // Items whose NodeID is not an Object, or is missing from the warm-check result,
                // are never aggregated.
                if (!objMap.TryGetValue(it.NodeID, out var isObject) || !isObject)
                    continue; // only roots can Object

                if (!_objects.TryGetValue(it.TagCode, out var entry))
                    entry = _objects[it.TagCode] = new ObjectEntry(it.TagCode, it.NodeID, -1);

                var vars = UaBrowseHelper.BrowseVariableNodesWithMeta(session, it.NodeID, entry.Depth);
                foreach (var (leafNodeId, path, meta) in vars)
                {
                    // Browse path ["Motor","Speed"] becomes "Motor.Speed". Upsert later splits it
                    // on '.', so a segment that contains '.' nests one level deeper.
                    var dataPath = string.Join('.', path);

                    entry.PathToLeaf[dataPath] = new VarLeaf(leafNodeId, meta);

                    if (!entry.VarToPaths.TryGetValue(leafNodeId, out var pathList))
                        entry.VarToPaths[leafNodeId] = pathList = new List<string>();

                    // One variable reached by several paths keeps all of them, compared
                    // case-insensitively.
                    if (!pathList.Contains(dataPath, StringComparer.OrdinalIgnoreCase))
                        pathList.Add(dataPath);

                    // Each variable is collected once across all objects, so it is monitored once,
                    // and FindOwners fans each change out to every owner.
                    dyn.Add(leafNodeId);
                }
            }

            // 4) Subscription
            if (dyn.Count > 0)
            {
                _subHelper.EnsureSubscription(session, displayName: "dyn", publishingIntervalMs: 200);
                // The callback is registered before items are added so that notifications for the
                // new items go to HandleValue.
                _subHelper.SetFastDataChangeCallback(HandleValue);
                _subHelper.AddOrUpdateMonitoredItems(dyn);

                // 5) Read first value from assembled state
                var first = UaReadHelper.ReadValues(session, dyn, TimestampsToReturn.Neither);
                // Notifications already arrive on the subscription's thread, and HandleValue
                // takes the same lock before it changes a state.
                lock (_objects)
                {
                    foreach (var kv in first)
                    {
                        var dv = kv.Value;
                        if (!StatusCode.IsGood(dv.StatusCode)) continue;

                        // We need to know which object/path the dynamic leaf belongs to, to emit state to the correct object.
                        foreach (var (objEntry, paths) in FindOwners(kv.Key))
                        {
                            foreach (var p in paths)
                            {
                                OpcJsonHelper.Upsert(objEntry.State, p.Split('.'), dv.Value);
                            }
                        }
                    }

                    // First emit
                    foreach (var e in _objects.Values)
                        EmitObjectStateToDeviceData(e);
                }
            }

            _log.Debug($"[OpcObjectAgg] Wiring ok. objects={_objects.Count}, dynamicVars={dyn.Count}");
        }
        catch (Exception ex)
        {
            _log.WriteError(ex, "[OpcObjectAgg] EnsureWiring failed.");
            Interlocked.Exchange(ref _initOnce, 0);
        }
    }

    // Resets the _initOnce flag so EnsureWiring can run again after a session reconnect.
    public void Reset()
    {
        // _objects is kept, so the next wiring merges into the existing entries and keeps their
        // depths.
        Interlocked.Exchange(ref _initOnce, 0);
    }

    // Releases internal resources and detaches from session.
    public void Close(ISession session)
    {
        try
        {
            _subHelper.Close(session); // unwire callbacks & drop monitored items
            // _initOnce is not cleared here, so EnsureWiring does nothing again until Reset is
            // called.
            lock (_objects)
                _objects.Clear();
            _log.Debug("[OpcObjectAgg] Closed and resources released.");
        }
        catch (Exception ex)
        {
            _log.WriteError(ex, "[OpcObjectAgg] Close failed.");
        }
    }

    // _subHelper subscription callback: a per-variable dynamic leaf value changed.
    private void HandleValue(MonitoredItem item, DataValue dv)
    {
        try
        {
            // The key is the NodeId string form, so it must match the string form of the browsed
            // leaf ids.
            var nodeId = item?.ResolvedNodeId;
            if (nodeId == null) return;
            var varNodeId = nodeId.ToString();

            lock (_objects)
            {
                foreach (var (objEntry, paths) in FindOwners(varNodeId))
                {
                    // If status is bad, write null — do NOT emit stale value with a Quality flag.
                    var value = StatusCode.IsGood(dv.StatusCode) ? dv.Value : null;
                    foreach (var p in paths)
                    {
                        OpcJsonHelper.Upsert(objEntry.State, p.Split('.'), value);
                    }

                    // Each change rebuilds and emits the whole JSON of every owning object.
                    EmitObjectStateToDeviceData(objEntry);
                }
            }
        }
        catch (Exception ex)
        {
            _log.WriteError(ex, "[OpcObjectAgg] OnValue failed.");
        }
    }

    // Emits current state of an object to DeviceData under key = object tag
    private void EmitObjectStateToDeviceData(ObjectEntry entry)
    {
        using var doc = OpcJsonHelper.BuildJsonFromState(entry.State);
        // Clone is required because doc is disposed when this method returns, and RootElement
        // becomes unusable then.
        _deviceData.Set(entry.TagCode, doc.RootElement.Clone());
    }

    // Writes a partial object JSON to the OPC UA server.
    // Returns a flat dictionary of <DataPath, OPC UA StatusCode> containing the write results of every attempted attribute.
    public Dictionary<string, StatusCode> WriteObject(ISession session, string objTagCode, JsonElement json, bool partial = true)
    {
        if (session == null) throw new ArgumentNullException(nameof(session));
        if (!_objects.TryGetValue(objTagCode, out var entry))
            throw new InvalidOperationException($"Object '{objTagCode}' not wired. Call EnsureWiring first.");

        // a. Flatten JSON into paths
        var flat = new Dictionary<string, JsonElement>(StringComparer.OrdinalIgnoreCase);
        OpcJsonHelper.Flatten(json, "", flat);

        var writes = new WriteValueCollection();
        var attemptedPaths = new List<string>();

        // b. Map data paths to NodeIDs and apply strict type conversions
        foreach (var (path, je) in flat)
        {
            if (!entry.PathToLeaf.TryGetValue(path, out var leaf))
            {
                // With partial=false, one unknown path aborts the call before anything is sent.
                if (!partial) throw new KeyNotFoundException($"Path '{path}' not found under object '{objTagCode}'.");
                continue;
            }

            // Throws even when partial is true, so one bad value means no field is written.
            if (!OpcJsonHelper.TryConvertJson(je, leaf.TypeMeta, out var cnv))
                throw new InvalidOperationException($"JSON value cannot be converted. path='{path}', target={leaf.TypeMeta}");

            writes.Add(new WriteValue
            {
                NodeId = new NodeId(leaf.VarNodeId),
                AttributeId = Attributes.Value,
                Value = new DataValue(new Variant(cnv))
            });
            // attemptedPaths stays index-aligned with writes so that results can be paired by
            // position.
            attemptedPaths.Add(path);
        }

        var results = new Dictionary<string, StatusCode>(StringComparer.OrdinalIgnoreCase);
        if (writes.Count == 0) 
            return results; // Return empty dictionary if there is nothing to write

        // c. Execute a single bulk operation request over the OPC UA session
        session.Write(null, writes, out var returnedStatusCodes, out var diagInfos);

        // d. Iterate over the status code collection and pair index-by-index with attempted paths
        for (int i = 0; i < returnedStatusCodes.Count; i++)
        {
            // This assumes the server returns one status per write, in request order.
            results[attemptedPaths[i]] = returnedStatusCodes[i];
        }

        return results;
    }

    // Boolean wrapper over WriteObject.
    // Reports each individual result over the observer callback if requested.
    public bool WriteObjectValue(
        ISession session,
        string objTagCode,
        JsonElement json,
        bool partial = true,
        Action<string, StatusCode> onEachResult = null)
    {
        var results = WriteObject(session, objTagCode, json, partial);
        bool hasAnyError = false;

        foreach (var (path, status) in results)
        {
            // Every result is reported. An error does not stop the loop.
            onEachResult?.Invoke(path, status);

            if (!StatusCode.IsGood(status))
                hasAnyError = true;
        }

        return !hasAnyError;
    }

    // Returns (entry, ordered DataPaths mapped to a varNodeId), one per object that has this leaf.
    // Note: one varNodeId can exist across multiple objects/fields/sensors.
    private IEnumerable<(ObjectEntry entry, List<string> paths)> FindOwners(string varNodeId)
    {
        foreach (var e in _objects.Values)
        {
            // Yields nothing when no wired object owns the variable.
            if (e.VarToPaths.TryGetValue(varNodeId, out var paths) && paths.Count > 0)
                yield return (e, paths);
        }
    }
}
