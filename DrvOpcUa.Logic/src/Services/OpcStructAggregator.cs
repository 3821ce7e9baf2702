/*
 * Links OPC UA variables whose values are ExtensionObjects to device tags and keeps each tag's
 * current value as JSON. EnsureWiring runs once per connection: it reads each candidate variable's
 * DataType, records tag and node entries in _map and _idMap, subscribes, and reads initial values.
 * Subscription notifications (OnValue) and values handed in by the driver (TryHandleExternalValue)
 * are decoded through the complex type helper _ct and stored in DeviceData. PartialWrite uses the
 * same maps and helper to patch and write a structure back. Close drops the subscription and both
 * maps and re-arms EnsureWiring.
 */
using System.Numerics;
using System.Text.Json;
using Scada.Comm.Extensions;

namespace Scada.Comm.Drivers.DrvOpcUa.Logic.Services;

internal sealed partial class OpcStructAggregator
{
    /// <summary>
    /// Registry entry mapping TAG to underlying OPC structure.
    /// </summary>
    private sealed class StructEntry
    {
        public string TagCode { get; init; } = "";
        /// <summary>
        /// Node id text from the configuration item, used as-is when subscribing, reading and
        /// writing.
        /// </summary>
        public string VarNodeId { get; init; } = "";
        public Opc.Ua.NodeId   Node { get; init; } = Opc.Ua.NodeId.Null;
        /// <summary>
        /// The NodeId's ToString form, which is the lookup key into _idMap for subscription
        /// notifications.
        /// </summary>
        public string Key { get; init; } = "";
        /// <summary>
        /// DataType NodeId read from the server during wiring and passed along with each decode.
        /// </summary>
        public Opc.Ua.NodeId DataTypeId { get; init; } = Opc.Ua.NodeId.Null;
    }

    private readonly Scada.Comm.Devices.DeviceData _deviceData;
    private readonly Scada.Log.ILog _log;
    private readonly UaSubscriptionHelper _subHelper;

    /// <summary>
    /// Complex type helper (used for struct detection and decoding).
    /// </summary>
    private UaComplexTypeHelper? _ct;

    /// <summary>
    /// Guard - wiring can be invoked after each Connect.
    /// </summary>
    private int _wiringOnce;

    /// <summary>
    /// Registry of OPC compound variables (STRUCT) and their tags.
    /// </summary>
    private readonly Dictionary<string, StructEntry> _map = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Keyed by NodeId string with ordinal comparison, so notification lookups must produce exactly
    /// the same text that EnsureWiring stored.
    /// </summary>
    private readonly Dictionary<string, StructEntry> _idMap = new(StringComparer.Ordinal);

    public OpcStructAggregator(Scada.Comm.Devices.DeviceData deviceData, Scada.Log.ILog log)
    {
        _deviceData = deviceData;
        _log = log;
        // The subscription helper is owned here and reused across connections; Close releases its
        // subscription.
        _subHelper = new UaSubscriptionHelper(log);
    }

    /// <summary>
    /// True when given variable TAG has been materialized as structure entry.
    /// </summary>
    public bool HasStructByTagCode(string tag)
    {
        return _map.ContainsKey(tag);
    }

    /// <summary>
    /// Wire STRUCT variables: load ComplexTypes, detect STRUCT subnodes,
    /// subscribe, decode, emit initial JSON per CNL.
    /// </summary>
    public void EnsureWiring(Opc.Ua.Client.ISession session, Scada.Comm.Drivers.DrvOpcUa.Config.OpcDeviceConfig cfg)
    {
        if (session == null || cfg == null)
        {
            return;
        }

        // Only the first call after construction or after Close does any work. Early returns
        // below, such as when no structure variables are found, still leave the guard set until
        // Close resets it.
        if (Interlocked.Exchange(ref _wiringOnce, 1) != 0)
        {
            return;
        }

        // 1) Prepare ComplexTypeSystem
        if (session is Opc.Ua.Client.Session clientSession)
        {
            try
            {
                // Type-system loading runs synchronously. On failure _ct stays null, which later
                // makes PartialWrite return false and makes decodes emit JSON null.
                _ct = new UaComplexTypeHelper(clientSession);
                _ct.EnsureLoadedAsync().GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                _log.WriteError(ex, "[OpcStructAgg] ComplexTypes load failed.");
                _ct = null;
            }
        }

        // 2) Discover STRUCT-backed variables by DataType
        var active = cfg.AllSubscriptions
            .SelectMany(s => s.Items)
            .Where(it => it.Active && !string.IsNullOrWhiteSpace(it.NodeID))
            .Where(it => it.DataTypeName == "Opc.Ua.ExtensionObject")
            .ToList();
        if (active.Count == 0)
        {
            return;
        }

        // A single batched read fetches the DataType attribute of every candidate. The results in
        // rres are matched back to items by index.
        var reads = new Opc.Ua.ReadValueIdCollection();
        foreach (var it in active)
        {
            reads.Add(new Opc.Ua.ReadValueId { NodeId = new Opc.Ua.NodeId(it.NodeID), AttributeId = Opc.Ua.Attributes.DataType });
        }
        session.Read(null, 0, Opc.Ua.TimestampsToReturn.Neither, reads, out Opc.Ua.DataValueCollection rres, out _);

        var entries = new List<StructEntry>();
        for (int i = 0; i < active.Count; i++)
        {
            var it = active[i];
            var rv = rres[i];
            if (!Opc.Ua.StatusCode.IsGood(rv.StatusCode))
            {
                continue;
            }
            // Items whose read failed or whose DataType is not a NodeId are skipped and get no
            // struct entry.
            if (rv.Value is not Opc.Ua.NodeId dtn)
            {
                continue;
            }

            // When the complex type helper loaded, every ExtensionObject-typed item is accepted
            // without calling IsStructureDataType. That check decides only when _ct is null.
            bool isStruct =
                (_ct != null) ||
                IsStructureDataType(session, dtn);

            if (!isStruct)
            {
                continue;
            }

            var nodeId = new Opc.Ua.NodeId(it.NodeID);
            var key = nodeId.ToString();
            var se = new StructEntry
            {
                TagCode = it.TagCode,
                VarNodeId = it.NodeID,
                Node = nodeId,
                Key = key,
                DataTypeId = dtn
            };
            entries.Add(se);
            // A later item with the same tag code (compared case-insensitively) or the same node
            // key overwrites the earlier entry.
            _map[it.TagCode] = se;
            _idMap[key] = se;
        }

        if (entries.Count == 0)
        {
            return;
        }

        // 3) Subscription
        _subHelper.EnsureSubscription(session, "structs", 200, 10u, 10000u);
        _subHelper.SetFastDataChangeCallback(OnValue);
        // The callback is set before items are added, so no notification arrives without a
        // handler.
        _subHelper.AddOrUpdateMonitoredItems(entries.Select(v => v.VarNodeId));

        // 4) Immediate read-through
        var values = UaReadHelper.ReadValues(session, entries.Select(v => v.VarNodeId), Opc.Ua.TimestampsToReturn.Neither);
        foreach (var se in entries)
        {
            if (!values.TryGetValue(se.VarNodeId, out var dv) || !Opc.Ua.StatusCode.IsGood(dv.StatusCode))
            {
                continue;
            }
            if (dv.Value is not Opc.Ua.ExtensionObject ex)
            {
                continue;
            }
            EmitDecoded(se.TagCode, se.DataTypeId, ex);
        }

        _log.Debug($"[OpcStructAgg] Wiring ok. structVars={entries.Count}");
    }

    /// <summary>
    /// Release subscriptions and drop wiring state.
    /// </summary>
    public void Close(Opc.Ua.Client.ISession session)
    {
        _subHelper.Close(session);
        _map.Clear();
        _idMap.Clear();
        // Resetting the guard lets the next EnsureWiring rebuild the maps and subscription after a
        // reconnect.
        Interlocked.Exchange(ref _wiringOnce, 0);
    }

    private void OnValue(Opc.Ua.Client.MonitoredItem item, Opc.Ua.DataValue dv)
    {
        try
        {
            // Prefers the server-resolved id and falls back to the configured start id. Its text
            // must match the StructEntry.Key stored in _idMap.
            var nid = item?.ResolvedNodeId ?? item?.StartNodeId;
            if (nid == null)
            {
                return;
            }

            var key = nid.ToString();
            if (!_idMap.TryGetValue(key, out var se))
            {
                return;
            }

            if (Opc.Ua.StatusCode.IsGood(dv.StatusCode) && dv.Value is Opc.Ua.ExtensionObject ex)
            {
                EmitDecoded(se.TagCode, se.DataTypeId, ex);
            }
            else
            {
                // A bad status or a value that is not an ExtensionObject stores JSON null for the
                // tag, rather than keeping the previous value.
                Emit(se.TagCode, null);
            }
        }
        catch (Exception ex)
        {
            _log.WriteError(ex, "[OpcStructAgg] OnValue failed.");
        }
    }

    /// <summary>
    /// Decode OPC ExtensionObject into a JSON document and store it.
    /// </summary>
    private void EmitDecoded(string tagCode, Opc.Ua.NodeId dataTypeId, Opc.Ua.ExtensionObject ex)
    {
        // Prefer ComplexType decoder if available
        if (_ct != null && _ct.TryDumpToJson(ex, out var jsonElement))
        {
            // Cloning detaches the element from the JSON buffer produced by TryDumpToJson before
            // it is stored in DeviceData.
            _deviceData.Set(tagCode, jsonElement.Clone(), 1);
            return;
        }

        // Without the helper, or when dumping fails, the tag is set to JSON null.
        Emit(tagCode, null);
    }

    private void Emit(string tagCode, object? obj)
    {
        // Wraps the value under an empty property name because BuildJsonFromState always writes an
        // object. For null this builds {"":null}, and the "" property then yields the bare null
        // element.
        var state = new Dictionary<string, object?> { [""] = obj };
        using var doc = OpcJsonHelper.BuildJsonFromState(state);
        var root = doc.RootElement;
        var json = root.TryGetProperty("", out var fallback) ? fallback : root;
        // Cloned because the document is disposed at the end of this method.
        _deviceData.Set(tagCode, json.Clone(), 1);
    }

    /// <summary>
    /// Read-modify-write of an OPC structure: the JSON members are applied
    /// to the current readback value (ToEncodeable -> property patch ->
    /// Encode -> Write). The whole encoded structure is rewritten;
    /// members absent from the JSON keep their current values.
    /// Returns false when there is no structure mapping or a step fails.
    /// </summary>
    public bool PartialWrite(Opc.Ua.Client.ISession session, string tagCode, JsonElement json)
    {
        if (_ct == null) return false;
        if (!_map.TryGetValue(tagCode, out var se)) return false;

        // Reads the current value fresh instead of using the last notification, so members missing
        // from the JSON keep the server's present values.
        var rd = new Opc.Ua.ReadValueId { NodeId = new Opc.Ua.NodeId(se.VarNodeId), AttributeId = Opc.Ua.Attributes.Value };
        session.Read(null, 0, Opc.Ua.TimestampsToReturn.Neither,
                     new Opc.Ua.ReadValueIdCollection { rd }, out var rres, out _);
        if (rres.Count == 0 || !Opc.Ua.StatusCode.IsGood(rres[0].StatusCode)) return false;
        if (rres[0].Value is not Opc.Ua.ExtensionObject exo) return false;
        if (!_ct.TryToEncodeable(exo, out var enc) || enc == null) return false;

        // A JSON array, scalar or null is rejected; the patch must be an object of member names.
        if (json.ValueKind != JsonValueKind.Object) return false;
        if (!ApplyJsonPatch(enc, json)) return false;

        var bytes = _ct.EncodeToBinary(enc);
        // The patched object is re-encoded in binary, tagged with its own binary encoding id, and
        // written back as one whole value.
        var newExo = new Opc.Ua.ExtensionObject(enc.BinaryEncodingId, bytes);

        var wv = new Opc.Ua.WriteValue {
            NodeId = se.VarNodeId, AttributeId = Opc.Ua.Attributes.Value,
            Value = new Opc.Ua.DataValue(new Opc.Ua.Variant(newExo))
        };
        session.Write(null, new Opc.Ua.WriteValueCollection { wv }, out var sres, out _);
        // True only when the server returned a Good status for the single write.
        return sres.Count > 0 && Opc.Ua.StatusCode.IsGood(sres[0]);
    }

    /// <summary>
    /// Recursive property/field patch: json leaves replace matching .NET
    /// members on the live ComplexTypeSystem object (strings, numbers,
    /// enums, arrays, nested structs). Members not present in JSON keep
    /// their readback value. The leaf values are written as given.
    /// </summary>
    private static bool ApplyJsonPatch(object target, JsonElement patchObject)
    {
        if (target == null || patchObject.ValueKind != JsonValueKind.Object) return false;

        var type = target.GetType();
        // Member names are matched case-insensitively, and a repeated JSON name keeps its last
        // value. Names that match no public member are ignored.
        var props = new Dictionary<string, JsonElement>(StringComparer.OrdinalIgnoreCase);
        foreach (var p in patchObject.EnumerateObject())
        {
            props[p.Name] = p.Value;
        }

        foreach (var prop in type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
        {
            // Read-only properties are skipped. Public fields have no such check and are set
            // through reflection.
            if (!prop.CanWrite) continue;
            if (!props.TryGetValue(prop.Name, out var jv)) continue;
            // TryAssign's result is ignored, so a member whose JSON cannot be converted keeps its
            // value while the patch as a whole still returns true.
            TryAssign(target, prop.PropertyType, v => prop.SetValue(target, v), prop.GetValue(target), jv);
        }

        foreach (var field in type.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
        {
            if (!props.TryGetValue(field.Name, out var jv)) continue;
            TryAssign(target, field.FieldType, v => field.SetValue(target, v), field.GetValue(target), jv);
        }
        return true;
    }

    /// <summary>
    /// Converts one JSON value to the member's type and stores it through setter. Returns false,
    /// with no call to setter, when conversion is not possible.
    /// </summary>
    private static bool TryAssign(object owner, Type memberType, Action<object?> setter,
                                  object? currentVal, JsonElement elem)
    {
        var isNullable = Nullable.GetUnderlyingType(memberType) != null;
        var ut = Nullable.GetUnderlyingType(memberType) ?? memberType;

        if (ut == typeof(string))
        {
            // Any element kind becomes a string through its text form: number 5 becomes "5", and
            // JSON null becomes a null string.
            setter(elem.ValueKind == JsonValueKind.Null ? null : elem.ToString());
            return true;
        }
        if (ut.IsEnum)
        {
            try
            {
                object ev;
                if (elem.ValueKind == JsonValueKind.String)
                    ev = Enum.Parse(ut, elem.GetString() ?? "", ignoreCase: true);
                else
                {
                    // Numbers that fit UInt64 are cast to the enum's underlying type. Any other
                    // element, including negative numbers, becomes 0.
                    var n = (ulong)(elem.ValueKind == JsonValueKind.Number && elem.TryGetUInt64(out var u) ? (long)u : 0L);
                    ev = Enum.ToObject(ut, Convert.ChangeType(n, Enum.GetUnderlyingType(ut)));
                }
                setter(ev);
                return true;
            }
            catch { return false; }
        }
        if (ut.IsArray)
        {
            if (elem.ValueKind != JsonValueKind.Array) return false;
            var et = ut.GetElementType()!;
            var list = new List<object?>();
            foreach (var item in elem.EnumerateArray())
            {
                // One unconvertible item aborts the whole array, leaving the member unchanged. On
                // success a new array replaces the old one entirely, so its length follows the
                // JSON.
                if (!ConvertJson(item, et, out var iv)) return false;
                list.Add(iv);
            }
            var arr = Array.CreateInstance(et, list.Count);
            for (int i = 0; i < list.Count; i++) arr.SetValue(list[i], i);
            setter(arr);
            return true;
        }
        // nested complex type: object -> recurse
        if (ut is not null
            && ut != typeof(string) && !ut.IsPrimitive && !ut.IsEnum
            && !ut.IsValueType
            && elem.ValueKind == JsonValueKind.Object)
        {
            // Nested reference types are patched in place on the current value, or on a new
            // instance when the member is null and the type has a parameterless constructor.
            // Nested value types are not handled here and go to scalar conversion below.
            var target = currentVal
                         ?? (ut.GetConstructor(Type.EmptyTypes) is not null
                             ? Activator.CreateInstance(ut)
                             : null);
            if (target == null) return false;
            if (!ApplyJsonPatch(target, elem)) return false;
            setter(target);
            return true;
        }

        // scalar conversion
        if (ConvertJson(elem, memberType, out var nv))
        {
            setter(nv);
            return true;
        }
        // Fallback for JSON null when conversion failed: reference types and Nullable members are
        // cleared, while a plain value type returns false.
        if (elem.ValueKind == JsonValueKind.Null && (!memberType.IsValueType || isNullable))
        {
            setter(null);
            return true;
        }
        return false;
    }

    private static bool ConvertJson(JsonElement elem, Type targetType, out object? value)
    {
        try
        {
            // Only JsonElementConvertException leads on to the fallbacks below; other exceptions
            // propagate.
            value = elem.ConvertToItem(targetType);
            return true;
        }
        catch (JsonElementConvertException)
        {
        }
        // DateTime text is parsed with DateTime.TryParse under the current culture, and Guid text
        // with Guid.TryParse. These run only after ConvertToItem has failed.
        if (targetType == typeof(DateTime) && elem.ValueKind == JsonValueKind.String && DateTime.TryParse(elem.GetString(), out var dt)) { value = dt; return true; }
        if (targetType == typeof(Guid)     && elem.ValueKind == JsonValueKind.String && Guid.TryParse(elem.GetString(), out var g))   { value = g; return true; }
        value = null;
        return false;
    }

    /// <summary>
    /// Called by the driver when it receives a raw ExtensionObject for a TAG
    /// (e.g. from a periodic read). Checks if the TAG is a known structure TAG
    /// and decodes it with the ComplexType helper.
    /// </summary>
    public bool TryHandleExternalValue(string tagCode, Opc.Ua.ExtensionObject ex)
    {
        try
        {
            // An unknown tag returns false so the caller can handle the value as an ordinary tag.
            if (!_map.TryGetValue(tagCode, out var se))
            {
                return false;
            }
            // True means the tag was handled, even when decoding failed and JSON null was stored.
            EmitDecoded(se.TagCode, se.DataTypeId, ex);
            return true;
        }
        catch (Exception ex2)
        {
            _log.WriteError(ex2, "[OpcStructAgg] TryHandleExternalValue failed.");
            return false;
        }
    }
}
