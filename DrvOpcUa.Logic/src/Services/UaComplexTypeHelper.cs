/*
 * Wraps a client session to turn OPC UA ExtensionObjects into encodeable objects, encode and
 * decode them in the UA binary format, and dump them to JSON. The constructor fixes the type
 * system and the message context, and both binary directions share that context. EnsureLoadedAsync
 * loads the server's custom types into the ComplexTypeSystem before conversions rely on them. The
 * JSON dump decodes first, then serializes the object and strips UA type-id properties.
 */
using System.IO;
using System.Text.Json;
using Opc.Ua;
using Opc.Ua.Client;
using Opc.Ua.Client.ComplexTypes;

namespace Scada.Comm.Drivers.DrvOpcUa.Logic.Services
{
    internal sealed class UaComplexTypeHelper : IDisposable
    {
        private readonly Session _session;
        private readonly ComplexTypeSystem _cts;
        private readonly ServiceMessageContext _ctx;
        /// <summary>
        /// Holds 0 until the first EnsureLoadedAsync call and 1 after it; it is an int so that
        /// Interlocked can swap it.
        /// </summary>
        private int _loaded;

        public UaComplexTypeHelper(Session session)
        {
            _session = session ?? throw new ArgumentNullException(nameof(session));
            _cts = new ComplexTypeSystem(_session);

            // Mindig van message contextünk:
            var ctx = _session.MessageContext as ServiceMessageContext;
            // When the session has no ServiceMessageContext, a new one is built from the session's
            // factory (or the global one) and its namespace table, with an empty server table.
            if (ctx is null)
            {
                ctx = new ServiceMessageContext
                {
                    Factory = _session.Factory ?? EncodeableFactory.GlobalFactory,
                    NamespaceUris = _session.NamespaceUris,
                    ServerUris = new StringTable()
                };
            }
            _ctx = ctx;
        }

        /// <summary>Load user types from namespaces into the ComplexTypeSystem.</summary>
        public async Task EnsureLoadedAsync(CancellationToken ct = default)
        {
            // Exchange sets the flag and returns the old value, so only the first caller, even
            // among concurrent ones, runs Load. Later callers return at once without waiting for
            // that load to finish.
            if (Interlocked.Exchange(ref _loaded, 1) == 1) return;
            await _cts.Load(false, false, ct).ConfigureAwait(false);
        }

        /// <summary>Convert ExtensionObject → IEncodeable (if possible).</summary>
        public bool TryToEncodeable(ExtensionObject ex, out IEncodeable? encodeable)
        {
            encodeable = null;
            try
            {
                // A body the stack has already decoded is returned as it is, with no type lookup.
                if (ex.Body is IEncodeable fast) { encodeable = fast; return true; }

                var factory = _session.Factory ?? EncodeableFactory.GlobalFactory;
                // The ExtensionObject's TypeId must map to a known system type; an unknown id
                // gives false.
                var sysType = factory.GetSystemType(ex.TypeId);
                if (sysType is null) return false;

                // Only binary bodies are decoded. Other body kinds return false, and any exception
                // during lookup or decoding also yields false.
                if (ex.Body is byte[] bytes)
                {
                    var e = (IEncodeable)Activator.CreateInstance(sysType)!;
                    using var ms = new MemoryStream(bytes, writable: false);
                    using var dec = new BinaryDecoder(ms, _ctx, leaveOpen: true);
                    e.Decode(dec);
                    encodeable = e; return true;
                }
                return false;
            }
            catch { encodeable = null; return false; }
        }

        /// <summary>IEncodeable → Binary byte[].</summary>
        public byte[] EncodeToBinary(IEncodeable enc)
        {
            using var ms = new MemoryStream();
            // The encoder is closed inside this block so all its output is in the stream before
            // ToArray; leaveOpen keeps the stream usable afterward.
            using (var e = new BinaryEncoder(ms, _ctx, leaveOpen: true))
            {
                enc.Encode(e);   // the encoder writes out the proper byte[]
                e.Close();
            }
            return ms.ToArray();
        }

        /// <summary>byte[] → IEncodeable, given expected type id.</summary>
        public IEncodeable? DecodeFromBinary(byte[] bytes, ExpandedNodeId expectedTypeId)
        {
            // Returns null both for an unknown type id and for any decoding failure.
            try
            {
                var factory = _session.Factory ?? EncodeableFactory.GlobalFactory;
                var sysType = factory.GetSystemType(expectedTypeId);
                if (sysType is null) return null;

                var e = (IEncodeable)Activator.CreateInstance(sysType)!;
                using var ms = new MemoryStream(bytes, writable: false);
                using var dec = new BinaryDecoder(ms, _ctx, leaveOpen: true);
                e.Decode(dec);
                return e;
            }
            catch { return null; }
        }

        /// <summary>
        /// Nothing is released here; the session passed in is not closed.
        /// </summary>
        public void Dispose()
        {
        }

        // ---------- JsonDump with UA metadata ----------
        private static JsonElement PruneUaMetadata(JsonElement elem)
        {
            // Copies the element recursively and drops any property whose name is in UaMetaKeys,
            // at every nesting level. Names match case-sensitively, and arrays and primitive
            // values are copied unchanged.
            static void Write(JsonElement e, Utf8JsonWriter w)
            {
                switch (e.ValueKind)
                {
                    case JsonValueKind.Object:
                        w.WriteStartObject();
                        foreach (var prop in e.EnumerateObject())
                        {
                            if (UaMetaKeys.Contains(prop.Name)) continue; // ⬅️ kihagyás
                            w.WritePropertyName(prop.Name);
                            Write(prop.Value, w);
                        }
                        w.WriteEndObject();
                        break;

                    case JsonValueKind.Array:
                        w.WriteStartArray();
                        foreach (var it in e.EnumerateArray())
                            Write(it, w);
                        w.WriteEndArray();
                        break;

                    default:
                        e.WriteTo(w); // primitív: változatlanul
                        break;
                }
            }

            using var ms = new MemoryStream();
            using (var w = new Utf8JsonWriter(ms))
                Write(elem, w);

            // Clone gives a root element that does not depend on the parsed JsonDocument.
            return JsonDocument.Parse(ms.ToArray()).RootElement.Clone();
        }

        public bool TryDumpToJson(ExtensionObject ex, out JsonElement json)
        {
            json = default;
            if (!TryToEncodeable(ex, out var enc) || enc is null)
                return false;

            var opts = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            };

            // Serializes the public properties of the object's runtime type, so properties
            // declared on a derived type are included.
            var raw = JsonSerializer.SerializeToElement(enc, enc.GetType(), opts);

            // csak objecteknél vágjuk a metást
            json = raw.ValueKind == JsonValueKind.Object ? PruneUaMetadata(raw) : raw;
            return true;
        }

        // Fontos UA metadata kulcsok, amik kikerülnek
        private static readonly HashSet<string> UaMetaKeys = new(StringComparer.Ordinal)
{
    "TypeId",           // { "Id": 829, "Namespace": 1 }
    "BinaryEncodingId", // { "Id": ..., "Namespace": ... }
    "XmlEncodingId",    // { "Id": ..., "Namespace": ... }
    "StructureType" // opcionális, ha néha bejön structure typeInfo
};

    }
}
