/*
 * Builds and converts the JSON used for OPC UA values. Upsert grows a case-insensitive nested
 * dictionary tree, and BuildJsonFromState with WriteValue serializes that tree into a
 * JsonDocument. Flatten turns a nested JSON object into dotted-path leaves. TryConvertJson turns
 * an element into the .NET type that OpcTypeHelper infers from the variable metadata, fitting
 * one-dimensional arrays to their declared length.
 */
using System.Numerics;
using System.Text.Json;
using Scada.Comm.Extensions;

namespace Scada.Comm.Drivers.DrvOpcUa.Logic.Services;

internal static class OpcJsonHelper
{
    /// <summary>
    /// Insert or replace a value inside a nested dictionary, creating
    /// intermediate dictionaries as required.
    /// </summary>
    public static void Upsert(Dictionary<string, object?> root, string[] path, object? value)
    {
        // Walks every segment except the last, descending one dictionary level each time. For
        // example, path ["PID","Kp"] with value 5 ends with root["PID"]["Kp"] = 5. The path needs
        // at least one element, because the last segment is read with path[^1].
        var cur = root;
        for (int i = 0; i < path.Length - 1; i++)
        {
            var key = path[i];
            // A missing key, or a key holding a non-dictionary value, is replaced by a fresh
            // case-insensitive dictionary. Any scalar previously stored at an intermediate segment
            // is therefore lost.
            if (!cur.TryGetValue(key, out var next) || next is not Dictionary<string, object?>)
            {
                cur[key] = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
            }
            cur = (Dictionary<string, object?>)cur[key]!;
        }
        cur[path[^1]] = value;
    }

    /// <summary>
    /// Flatten a (possibly nested) JSON element into dotted-path leaves so
    /// that a recipe key like "PID.Kp" can index a JSON document whose
    /// actual shape is {"PID":{"Kp":5}}. Non-object values (scalars,
    /// arrays) are stored under their own full path.
    /// </summary>
    public static void Flatten(JsonElement elem, string prefix, Dictionary<string, JsonElement> dst)
    {
        switch (elem.ValueKind)
        {
            case JsonValueKind.Object:
                foreach (var prop in elem.EnumerateObject())
                {
                    // The top-level call passes an empty prefix, so first-level names carry no
                    // leading dot. {"PID":{"Kp":5}} yields "PID.Kp".
                    var name = string.IsNullOrEmpty(prefix) ? prop.Name : prefix + "." + prop.Name;
                    Flatten(prop.Value, name, dst);
                }
                break;
            // An Undefined element adds nothing, and an empty object also adds no entries. A
            // scalar or array passed with an empty prefix is stored under the key "".
            case JsonValueKind.Undefined:
                break;
            default:
                // Arrays are kept whole as one leaf rather than expanded per index. A duplicate
                // path overwrites the earlier entry.
                dst[prefix] = elem;
                break;
        }
    }

    /// <summary>
    /// Serialize an internal dictionary/value tree into a JsonDocument.
    /// </summary>
    public static JsonDocument BuildJsonFromState(Dictionary<string, object?> state)
    {
        using var ms = new MemoryStream();
        // The writer sits in its own block so it is disposed, and its buffered output flushed into
        // the stream, before the stream is rewound and parsed.
        using (var w = new Utf8JsonWriter(ms))
        {
            w.WriteStartObject();
            foreach (var kv in state)
            {
                w.WritePropertyName(kv.Key);
                WriteValue(kv.Value, w);
            }
            w.WriteEndObject();
        }
        ms.Position = 0;
        return JsonDocument.Parse(ms);
    }

    /// <summary>
    /// Recursively writes one value of the tree. Numeric types keep their JSON number form,
    /// DateTime and Guid become strings, and any unlisted type falls back to its ToString text.
    /// </summary>
    static void WriteValue(object? v, Utf8JsonWriter w)
    {
        switch (v)
        {
            case null:      w.WriteNullValue(); break;
            case string s:  w.WriteStringValue(s); break;
            case bool b:    w.WriteBooleanValue(b); break;
            case sbyte sb:  w.WriteNumberValue(sb); break;
            case byte b:    w.WriteNumberValue(b); break;
            case short sv:  w.WriteNumberValue(sv); break;
            case ushort us: w.WriteNumberValue(us); break;
            case int i:     w.WriteNumberValue(i); break;
            case uint ui:   w.WriteNumberValue(ui); break;
            case long l:    w.WriteNumberValue(l); break;
            case ulong ul:  w.WriteNumberValue(ul); break;
            case float f:   w.WriteNumberValue(f); break;
            case double d:  w.WriteNumberValue(d); break;
            case DateTime dt: w.WriteStringValue(dt); break;
            case Guid g:    w.WriteStringValue(g); break;
            // This case comes before the general Array case, so byte arrays become one base64
            // string instead of an array of numbers.
            case byte[] bytes: w.WriteStringValue(Convert.ToBase64String(bytes)); break;
            case Array arr:
                w.WriteStartArray();
                foreach (var e in arr) WriteValue(e, w);
                w.WriteEndArray();
                break;
            // Only Dictionary<string, object?> and derived types are written as nested objects.
            // Other dictionary types reach the default case.
            case Dictionary<string, object?> d2:
                w.WriteStartObject();
                foreach (var kv in d2)
                {
                    w.WritePropertyName(kv.Key);
                    WriteValue(kv.Value, w);
                }
                w.WriteEndObject();
                break;
            default:
                w.WriteStringValue(v.ToString());
                break;
        }
    }

    /// <summary>
    /// JSON element -> .NET value of the desired type; one-dimensional arrays
    /// are truncated or padded to the declared length.
    /// </summary>
    public static bool TryConvertJson(JsonElement elem, models.VarTypeMeta meta, out object? value)
    {
        // A null inferred type means the metadata has no usable .NET mapping, so conversion is
        // refused outright.
        var t = OpcTypeHelper.InferDotNetType(meta);
        if (t is null)
        {
            value = null;
            return false;
        }

        try
        {
            value = elem.ConvertToItem(t);
        }
        catch (JsonElementConvertException)
        {
            value = null;
            return false;
        }

        // Resizing applies only to single-dimension arrays with a positive declared length. For
        // declared length 3, a 5-element result keeps its first 3 items, and a 2-element int
        // result gets a third item of 0.
        if (value is Array arr && meta.ArrayDimensions is { Length: 1 } dims && dims[0] > 0)
        {
            int target = (int)dims[0];
            if (arr.Length != target)
            {
                var elemType = arr.GetType().GetElementType() ?? typeof(object);
                var fixed_ = Array.CreateInstance(elemType, target);

                int n = Math.Min(arr.Length, target);
                Array.Copy(arr, fixed_, n);

                if (n < target)
                {
                    // Reference-type elements are padded with null, and value types with their
                    // default instance.
                    object? defVal = elemType.IsValueType ? Activator.CreateInstance(elemType) : null;
                    for (int i = n; i < target; i++)
                        fixed_.SetValue(defVal, i);
                }

                value = fixed_;
            }
        }

        return true;
    }
}
