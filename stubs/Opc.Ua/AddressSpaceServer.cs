// Stand-in for an OPC UA server device: an in-memory address space loaded from a JSON file, answering
// the stand-in sessions' Browse, Read and Write calls and publishing data changes to their subscriptions.
using System.Text.Json;

namespace Opc.Ua.StandIn
{
    /// <summary>
    /// An OPC UA server at the endpoint URL its address-space file names. Its file lists namespaces,
    /// endpoints, users, structure data types and nodes (objects with children, variables of the
    /// built-in types, arrays and structures). A server not started by <see cref="Start"/> is started
    /// from the *.AddressSpace.json files in the Config directories at or below the program's directory
    /// when a session first connects to its URL.
    /// </summary>
    public sealed class AddressSpaceServer
    {
        private sealed class Node
        {
            public NodeId NodeId;
            public NodeClass NodeClass;
            public QualifiedName BrowseName;
            public NodeId DataType;
            public int ValueRank = ValueRanks.Scalar;
            public uint[] ArrayDimensions;
            public bool Writable = true;
            public object Value;
            public DateTime Timestamp;
            public StructureDefinition Definition;
            public readonly List<(NodeId Type, bool Forward, NodeId Target)> References = [];
        }

        private sealed class Item
        {
            public uint ClientHandle;
            public NodeId NodeId;
            public uint AttributeId;
            public uint QueueSize;
            public bool DiscardOldest;
            public bool Reporting;
            public readonly Queue<DataValue> Queue = new();
        }

        private sealed class ServerSubscription
        {
            public Timer Timer;
            public Action<MonitoredItemNotificationCollection> Publish;
            public readonly List<Item> Items = [];
        }

        private static readonly object FindSync = new();
        private static readonly Dictionary<string, AddressSpaceServer> Running = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Only these six reference types have a supertype here, so includeSubtypes in Browse knows
        /// no other hierarchy; an OPC UA server holds the whole tree of reference types, including
        /// NonHierarchicalReferences and its subtypes such as HasTypeDefinition.
        /// </summary>
        private static readonly Dictionary<NodeId, NodeId> ReferenceSupertypes = new()
        {
            [ReferenceTypeIds.HasChild] = ReferenceTypeIds.HierarchicalReferences,
            [ReferenceTypeIds.Organizes] = ReferenceTypeIds.HierarchicalReferences,
            [ReferenceTypeIds.Aggregates] = ReferenceTypeIds.HasChild,
            [ReferenceTypeIds.HasSubtype] = ReferenceTypeIds.HasChild,
            [ReferenceTypeIds.HasComponent] = ReferenceTypeIds.Aggregates,
            [ReferenceTypeIds.HasProperty] = ReferenceTypeIds.Aggregates
        };

        private readonly object sync = new();
        private readonly Dictionary<NodeId, Node> nodes = [];
        private readonly Dictionary<string, NodeId> typesByName = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<uint, ServerSubscription> subscriptions = [];
        /// <summary>
        /// Continuation points here are shared by all sessions, unlimited in number and kept until
        /// BrowseNext takes them; OPC UA keeps them per session, caps how many a session may hold
        /// and frees them when the session closes.
        /// </summary>
        private readonly Dictionary<string, List<ReferenceDescription>> continuationPoints = [];
        private readonly List<(MessageSecurityMode Mode, string PolicyUri)> endpoints = [];
        private readonly Dictionary<string, string> users = [];
        private readonly bool allowAnonymous;
        private readonly uint maxReferencesPerBrowse;
        private uint lastSubscriptionId;

        private AddressSpaceServer(JsonElement root)
        {
            EndpointUrl = Normalize(root.GetProperty("endpointUrl").GetString());
            allowAnonymous = !root.TryGetProperty("allowAnonymous", out JsonElement anonymous) || anonymous.GetBoolean();
            maxReferencesPerBrowse = root.TryGetProperty("maxReferencesPerBrowse", out JsonElement max) ? max.GetUInt32() : 1000;

            foreach (JsonElement ns in Items(root, "namespaces"))
                NamespaceUris.Append(ns.GetString());
            foreach (JsonElement endpoint in Items(root, "endpoints"))
            {
                endpoints.Add((Enum.Parse<MessageSecurityMode>(endpoint.GetProperty("securityMode").GetString()),
                    SecurityPolicies.BaseUri + endpoint.GetProperty("securityPolicy").GetString()));
            }
            if (endpoints.Count == 0)
                endpoints.Add((MessageSecurityMode.None, SecurityPolicies.None));
            if (root.TryGetProperty("users", out JsonElement userList))
            {
                foreach (JsonProperty user in userList.EnumerateObject())
                    users[user.Name] = user.Value.GetString();
            }

            // Root organizes only the Objects folder here, whereas an OPC UA server's Root also
            // organizes the Types and Views folders and its Objects folder holds the Server
            // object.
            Node rootFolder = AddNode(ObjectIds.RootFolder, "Root", NodeClass.Object);
            AddReference(rootFolder, ReferenceTypeIds.Organizes, AddNode(ObjectIds.ObjectsFolder, "Objects", NodeClass.Object));
            AddReference(AddNode(DataTypeIds.BaseDataType, "BaseDataType", NodeClass.DataType), ReferenceTypeIds.HasSubtype,
                AddNode(DataTypeIds.Structure, "Structure", NodeClass.DataType));

            foreach (JsonElement dataType in Items(root, "dataTypes"))
                AddDataType(dataType);
            AddNodes(Items(root, "nodes"), nodes[ObjectIds.ObjectsFolder], ReferenceTypeIds.Organizes);
        }

        public string EndpointUrl { get; }
        public NamespaceTable NamespaceUris { get; } = new();
        public bool IsRunning { get; private set; }

        /// <summary>
        /// Loads the address-space file and starts the server at its endpoint URL, in place of one
        /// running there.
        /// </summary>
        public static AddressSpaceServer Start(string fileName)
        {
            using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(fileName));
            AddressSpaceServer server = new(doc.RootElement) { IsRunning = true };
            AddressSpaceServer previous;
            lock (Running)
            {
                Running.TryGetValue(server.EndpointUrl, out previous);
                Running[server.EndpointUrl] = server;
            }
            previous?.Stop();
            return server;
        }

        /// <summary>
        /// Stops the server: its sessions lose their connection and its subscriptions stop publishing.
        /// </summary>
        public void Stop()
        {
            lock (Running)
            {
                if (Running.TryGetValue(EndpointUrl, out AddressSpaceServer server) && server == this)
                    Running.Remove(EndpointUrl);
            }
            lock (sync)
            {
                IsRunning = false;
                foreach (ServerSubscription subscription in subscriptions.Values)
                    subscription.Timer.Dispose();
                subscriptions.Clear();
            }
        }

        internal static AddressSpaceServer Find(string endpointUrl)
        {
            string url = Normalize(endpointUrl);
            lock (FindSync)
            {
                lock (Running)
                {
                    if (Running.TryGetValue(url, out AddressSpaceServer server))
                        return server;
                }
                return StartFromConfig(url);
            }
        }

        /// <summary>
        /// Starts the server of the URL from the Config directory beside the program, else from a Config
        /// directory below the program's directory, such as the communicator configuration of a project.
        /// </summary>
        private static AddressSpaceServer StartFromConfig(string url)
        {
            IEnumerable<string> fileNames = Directory
                .EnumerateFiles(AppContext.BaseDirectory, "*.AddressSpace.json", SearchOption.AllDirectories)
                .Where(fileName => Path.GetFileName(Path.GetDirectoryName(fileName)) == "Config")
                .OrderBy(fileName => fileName.Count(c => c == Path.DirectorySeparatorChar));
            foreach (string fileName in fileNames)
            {
                using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(fileName));
                if (Normalize(doc.RootElement.GetProperty("endpointUrl").GetString()) == url)
                    return Start(fileName);
            }
            return null;
        }

        private static string Normalize(string url) => url?.Trim().TrimEnd('/').ToLowerInvariant();

        private static IEnumerable<JsonElement> Items(JsonElement parent, string name) =>
            parent.TryGetProperty(name, out JsonElement array) ? array.EnumerateArray() : [];

        private Node AddNode(NodeId nodeId, string name, NodeClass nodeClass)
        {
            Node node = new() { NodeId = nodeId, NodeClass = nodeClass, BrowseName = new QualifiedName(name, nodeId.NamespaceIndex) };
            nodes.Add(nodeId, node);
            return node;
        }

        private static void AddReference(Node source, NodeId referenceType, Node target)
        {
            source.References.Add((referenceType, true, target.NodeId));
            target.References.Add((referenceType, false, source.NodeId));
        }

        private NodeId GetDataTypeId(string name) =>
            Enum.TryParse(name, out BuiltInType builtInType) ? new NodeId((uint)builtInType) :
            typesByName.TryGetValue(name, out NodeId typeId) ? typeId :
            throw new InvalidDataException($"Unknown data type '{name}'.");

        private void AddDataType(JsonElement item)
        {
            string name = item.GetProperty("name").GetString();
            Node node = AddNode(new NodeId(item.GetProperty("nodeId").GetString()), name, NodeClass.DataType);
            node.Definition = new StructureDefinition
            {
                DefaultEncodingId = new NodeId(item.GetProperty("encodingId").GetString()),
                Fields = Items(item, "fields").Select(field => new StructureField
                {
                    Name = field.GetProperty("name").GetString(),
                    DataType = GetDataTypeId(field.GetProperty("dataType").GetString()),
                    ValueRank = field.TryGetProperty("valueRank", out JsonElement rank) ? rank.GetInt32() : ValueRanks.Scalar
                }).ToList()
            };
            AddReference(nodes[DataTypeIds.Structure], ReferenceTypeIds.HasSubtype, node);
            typesByName[name] = node.NodeId;
        }

        private void AddNodes(IEnumerable<JsonElement> items, Node parent, NodeId referenceType)
        {
            foreach (JsonElement item in items)
            {
                bool isVariable = item.TryGetProperty("dataType", out JsonElement dataType);
                Node node = AddNode(new NodeId(item.GetProperty("nodeId").GetString()), item.GetProperty("name").GetString(),
                    isVariable ? NodeClass.Variable : NodeClass.Object);
                AddReference(parent, referenceType, node);

                if (isVariable)
                {
                    node.DataType = GetDataTypeId(dataType.GetString());
                    item.TryGetProperty("value", out JsonElement value);
                    node.ValueRank = item.TryGetProperty("valueRank", out JsonElement rank) ? rank.GetInt32() :
                        value.ValueKind == JsonValueKind.Array ? ValueRanks.OneDimension : ValueRanks.Scalar;
                    if (item.TryGetProperty("arrayDimensions", out JsonElement dims))
                        node.ArrayDimensions = dims.EnumerateArray().Select(d => d.GetUInt32()).ToArray();
                    if (item.TryGetProperty("writable", out JsonElement writable))
                        node.Writable = writable.GetBoolean();
                    node.Value = FromJson(value, node.DataType, node.ValueRank);
                    node.Timestamp = DateTime.UtcNow;
                }

                AddNodes(Items(item, "children"), node, ReferenceTypeIds.HasComponent);
            }
        }

        /// <summary>
        /// Converts a JSON value to the value of a data type: a .NET value of a built-in type, or an
        /// extension object with the binary encoded fields of a structure (missing fields take their defaults).
        /// </summary>
        private object FromJson(JsonElement json, NodeId dataType, int valueRank)
        {
            if (json.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null)
                return null;

            BuiltInType builtInType = TypeInfo.GetBuiltInType(dataType);
            if (valueRank >= ValueRanks.OneOrMoreDimensions)
            {
                List<object> items = json.EnumerateArray().Select(e => FromJson(e, dataType, ValueRanks.Scalar)).ToList();
                Array array = System.Array.CreateInstance(items.FirstOrDefault()?.GetType() ?? TypeInfo.GetSystemType(builtInType, ValueRanks.Scalar), items.Count);
                for (int i = 0; i < items.Count; i++)
                    array.SetValue(items[i], i);
                return array;
            }

            if (builtInType != BuiltInType.Null)
            {
                return builtInType switch
                {
                    BuiltInType.Boolean => json.GetBoolean(),
                    BuiltInType.SByte => json.GetSByte(),
                    BuiltInType.Byte => json.GetByte(),
                    BuiltInType.Int16 => json.GetInt16(),
                    BuiltInType.UInt16 => json.GetUInt16(),
                    BuiltInType.Int32 => json.GetInt32(),
                    BuiltInType.UInt32 => json.GetUInt32(),
                    BuiltInType.Int64 => json.GetInt64(),
                    BuiltInType.UInt64 => json.GetUInt64(),
                    BuiltInType.Float => json.GetSingle(),
                    BuiltInType.Double => json.GetDouble(),
                    BuiltInType.String => json.GetString(),
                    BuiltInType.DateTime => json.GetDateTime().ToUniversalTime(),
                    BuiltInType.Guid => json.GetGuid(),
                    BuiltInType.ByteString => json.GetBytesFromBase64(),
                    _ => throw new InvalidDataException($"No values of {builtInType} here.")
                };
            }

            StructureDefinition definition = nodes[dataType].Definition;
            using MemoryStream stream = new();
            using (BinaryEncoder encoder = new(stream, null, true))
                EncodeStructure(definition, json, encoder);
            return new ExtensionObject(definition.DefaultEncodingId, stream.ToArray());
        }

        private void EncodeStructure(StructureDefinition definition, JsonElement json, BinaryEncoder encoder)
        {
            foreach (StructureField field in definition.Fields)
            {
                json.TryGetProperty(field.Name, out JsonElement fieldJson);
                BuiltInType builtInType = TypeInfo.GetBuiltInType(field.DataType);
                if (builtInType == BuiltInType.Null)
                {
                    EncodeStructure(nodes[field.DataType].Definition, fieldJson, encoder);
                }
                else
                {
                    object value = FromJson(fieldJson, field.DataType, field.ValueRank) ??
                        (field.ValueRank < 0 && builtInType != BuiltInType.String && builtInType != BuiltInType.ByteString
                            ? Activator.CreateInstance(TypeInfo.GetSystemType(builtInType, field.ValueRank)) : null);
                    encoder.WriteField(field.Name, value, builtInType, field.ValueRank);
                }
            }
        }

        private void DecodeStructure(StructureDefinition definition, BinaryDecoder decoder)
        {
            foreach (StructureField field in definition.Fields)
            {
                if (TypeInfo.GetBuiltInType(field.DataType) is BuiltInType builtInType && builtInType != BuiltInType.Null)
                    decoder.ReadField(field.Name, builtInType, field.ValueRank);
                else
                    DecodeStructure(nodes[field.DataType].Definition, decoder);
            }
        }

        /// <summary>
        /// Checks a value against a variable's data type and value rank; a structure value must be
        /// an extension object with the type's encoding id whose body decodes exactly to its fields.
        /// </summary>
        private StatusCode CheckValue(Node node, object value)
        {
            if (TypeInfo.GetBuiltInType(node.DataType) != BuiltInType.Null)
                return value?.GetType() == TypeInfo.GetSystemType(TypeInfo.GetBuiltInType(node.DataType), node.ValueRank) ? StatusCodes.Good : StatusCodes.BadTypeMismatch;

            StructureDefinition definition = nodes[node.DataType].Definition;
            if (value is not ExtensionObject { Body: byte[] body } eo || !definition.DefaultEncodingId.Equals(eo.TypeId))
                return StatusCodes.BadTypeMismatch;

            try
            {
                using MemoryStream stream = new(body);
                using BinaryDecoder decoder = new(stream, null, true);
                DecodeStructure(definition, decoder);
                return stream.Position == stream.Length ? StatusCodes.Good : StatusCodes.BadDecodingError;
            }
            catch (Exception)
            {
                return StatusCodes.BadDecodingError;
            }
        }

        private static object Copy(object value) => value switch
        {
            Array array => array.Clone(),
            ExtensionObject { Body: byte[] body } eo => new ExtensionObject(eo.TypeId, body.Clone()),
            _ => value
        };

        private void EnsureRunning()
        {
            if (!IsRunning)
                throw new ServiceResultException(StatusCodes.BadNotConnected, "The server is not running.");
        }

        /// <summary>
        /// Checks a session's endpoint and user against the server's endpoints and users.
        /// </summary>
        internal void ActivateSession(MessageSecurityMode securityMode, string securityPolicyUri, UserIdentity identity)
        {
            EnsureRunning();
            if (!endpoints.Contains((securityMode, securityPolicyUri)))
                throw new ServiceResultException(StatusCodes.BadSecurityPolicyRejected, $"No endpoint with {securityMode} and {securityPolicyUri}.");
            if (identity == null || identity.TokenType == UserTokenType.Anonymous)
            {
                if (!allowAnonymous)
                    throw new ServiceResultException(StatusCodes.BadIdentityTokenRejected, "Anonymous access is not allowed.");
            }
            else if (!users.TryGetValue(identity.DisplayName ?? "", out string password) || password != identity.Password)
            {
                throw new ServiceResultException(StatusCodes.BadUserAccessDenied, "Wrong user name or password.");
            }
        }

        internal DataValue Read(ReadValueId readValueId, TimestampsToReturn timestampsToReturn)
        {
            lock (sync)
            {
                EnsureRunning();
                if (NodeId.IsNull(readValueId.NodeId) || !nodes.TryGetValue(readValueId.NodeId, out Node node))
                    return new DataValue(StatusCodes.BadNodeIdUnknown);

                bool isVariable = node.NodeClass == NodeClass.Variable;
                object value;
                switch (readValueId.AttributeId)
                {
                    case Attributes.NodeId: value = node.NodeId; break;
                    case Attributes.NodeClass: value = (int)node.NodeClass; break;
                    case Attributes.BrowseName: value = node.BrowseName; break;
                    case Attributes.DisplayName: value = new LocalizedText(node.BrowseName.Name); break;
                    case Attributes.Value when isVariable: value = Copy(node.Value); break;
                    case Attributes.DataType when isVariable: value = node.DataType; break;
                    case Attributes.ValueRank when isVariable: value = node.ValueRank; break;
                    case Attributes.ArrayDimensions when isVariable: value = node.ArrayDimensions?.Clone(); break;
                    case Attributes.AccessLevel when isVariable: value = (byte)(node.Writable ? 3 : 1); break;
                    case Attributes.DataTypeDefinition when node.Definition != null: value = new ExtensionObject(ExpandedNodeId.Null, node.Definition); break;
                    // Every other attribute gives BadAttributeIdInvalid here, including
                    // UserAccessLevel and Historizing, which every OPC UA variable has.
                    default: return new DataValue(StatusCodes.BadAttributeIdInvalid);
                }

                DataValue dataValue = new(new Variant(value));
                if (timestampsToReturn is TimestampsToReturn.Source or TimestampsToReturn.Both && readValueId.AttributeId == Attributes.Value)
                    dataValue.SourceTimestamp = node.Timestamp;
                if (timestampsToReturn is TimestampsToReturn.Server or TimestampsToReturn.Both)
                    dataValue.ServerTimestamp = DateTime.UtcNow;
                return dataValue;
            }
        }

        /// <summary>
        /// Only the Variant of the written DataValue is used: its status and timestamps are dropped
        /// and the source timestamp becomes the time of the write, whereas an OPC UA server that
        /// does not accept written status or timestamps rejects the write with
        /// BadWriteNotSupported.
        /// </summary>
        internal StatusCode Write(WriteValue writeValue) => SetValue(writeValue.NodeId, writeValue.AttributeId, writeValue.Value?.Value, true);

        /// <summary>
        /// Sets a variable's value as the device does, whether or not clients may write it, and
        /// notifies the subscriptions; a JSON value is converted to the variable's data type.
        /// </summary>
        public void SetValue(string nodeId, object value)
        {
            StatusCode result = SetValue(new NodeId(nodeId), Attributes.Value, value, false);
            if (StatusCode.IsBad(result))
                throw new ServiceResultException(result);
        }

        private StatusCode SetValue(NodeId nodeId, uint attributeId, object value, bool checkAccess)
        {
            lock (sync)
            {
                EnsureRunning();
                if (NodeId.IsNull(nodeId) || !nodes.TryGetValue(nodeId, out Node node))
                    return StatusCodes.BadNodeIdUnknown;
                if (node.NodeClass != NodeClass.Variable)
                    return StatusCodes.BadAttributeIdInvalid;
                if (attributeId != Attributes.Value || checkAccess && !node.Writable)
                    return StatusCodes.BadNotWritable;

                if (value is JsonElement json)
                    value = FromJson(json, node.DataType, node.ValueRank);
                StatusCode check = CheckValue(node, value);
                if (StatusCode.IsBad(check))
                    return check;

                node.Value = Copy(value);
                node.Timestamp = DateTime.UtcNow;
                // Every set value is queued at once, whether or not it equals the last one, with
                // no sampling interval; under the OPC UA default data change trigger, StatusValue,
                // a value equal to the last sampled one gives no notification.
                foreach (Item item in subscriptions.Values.SelectMany(s => s.Items))
                {
                    if (item.NodeId == nodeId && item.AttributeId == Attributes.Value)
                        Enqueue(item, node);
                }
                return StatusCodes.Good;
            }
        }

        private static void Enqueue(Item item, Node node)
        {
            // An item that is not Reporting queues nothing here, whereas an OPC UA item in
            // Sampling mode keeps sampling into its queue and reports those values once it is set
            // to Reporting.
            if (!item.Reporting)
                return;
            if (item.Queue.Count >= Math.Max(1, item.QueueSize))
            {
                // With DiscardOldest false a full queue drops the new value and keeps the old
                // ones, and no overflow bit is set in either case; OPC UA instead replaces the
                // newest queued value with the new one and sets the overflow bit when the queue
                // holds more than one value.
                if (!item.DiscardOldest)
                    return;
                item.Queue.Dequeue();
            }
            item.Queue.Enqueue(new DataValue(new Variant(Copy(node.Value))) { SourceTimestamp = node.Timestamp, ServerTimestamp = DateTime.UtcNow });
        }

        internal ReferenceDescriptionCollection Browse(NodeId nodeId, BrowseDirection browseDirection, NodeId referenceTypeId,
            bool includeSubtypes, uint nodeClassMask, uint maxResultsToReturn, out byte[] continuationPoint)
        {
            lock (sync)
            {
                EnsureRunning();
                if (NodeId.IsNull(nodeId) || !nodes.TryGetValue(nodeId, out Node node))
                    throw new ServiceResultException(StatusCodes.BadNodeIdUnknown, $"Node {nodeId} is unknown.");

                List<ReferenceDescription> found = node.References
                    .Where(r => browseDirection == BrowseDirection.Both || r.Forward == (browseDirection == BrowseDirection.Forward))
                    .Where(r => NodeId.IsNull(referenceTypeId) || r.Type == referenceTypeId || includeSubtypes && IsSubtype(r.Type, referenceTypeId))
                    .Select(r => (r.Type, r.Forward, Target: nodes[r.Target]))
                    .Where(r => nodeClassMask == 0 || ((uint)r.Target.NodeClass & nodeClassMask) != 0)
                    .Select(r => new ReferenceDescription
                    {
                        ReferenceTypeId = r.Type,
                        IsForward = r.Forward,
                        NodeId = r.Target.NodeId,
                        BrowseName = r.Target.BrowseName,
                        DisplayName = new LocalizedText(r.Target.BrowseName.Name),
                        NodeClass = r.Target.NodeClass
                    }).ToList();
                return Page(found, maxResultsToReturn, out continuationPoint);
            }
        }

        internal ReferenceDescriptionCollection BrowseNext(byte[] continuationPoint, bool release, out byte[] revisedContinuationPoint)
        {
            lock (sync)
            {
                EnsureRunning();
                string key = Convert.ToBase64String(continuationPoint ?? []);
                if (!continuationPoints.Remove(key, out List<ReferenceDescription> rest))
                    throw new ServiceResultException(StatusCodes.BadContinuationPointInvalid);
                revisedContinuationPoint = null;
                return release ? [] : Page(rest, 0, out revisedContinuationPoint);
            }
        }

        /// <summary>
        /// Returns as many references as the client and the server allow and keeps the rest under a
        /// new continuation point.
        /// </summary>
        private ReferenceDescriptionCollection Page(List<ReferenceDescription> references, uint maxResultsToReturn, out byte[] continuationPoint)
        {
            int limit = (int)(maxResultsToReturn == 0 ? maxReferencesPerBrowse : Math.Min(maxResultsToReturn, maxReferencesPerBrowse));
            continuationPoint = null;
            if (references.Count > limit)
            {
                continuationPoint = Guid.NewGuid().ToByteArray();
                continuationPoints[Convert.ToBase64String(continuationPoint)] = references.Skip(limit).ToList();
            }
            ReferenceDescriptionCollection page = [];
            page.AddRange(references.Take(limit));
            return page;
        }

        private static bool IsSubtype(NodeId referenceType, NodeId ofType)
        {
            while (ReferenceSupertypes.TryGetValue(referenceType, out referenceType))
            {
                if (referenceType == ofType)
                    return true;
            }
            return false;
        }

        internal uint CreateSubscription(int publishingInterval, Action<MonitoredItemNotificationCollection> publish)
        {
            lock (sync)
            {
                EnsureRunning();
                uint id = ++lastSubscriptionId;
                ServerSubscription subscription = new() { Publish = publish };
                // The timer pushes notifications to the callback every publishingInterval
                // milliseconds, taken as given, and an interval of 0 makes it fire only once; an
                // OPC UA server revises the interval, raising 0 to its fastest rate, and answers
                // the client's Publish requests under lifetime and keep-alive counts.
                subscription.Timer = new Timer(_ => Publish(subscription), null, publishingInterval, publishingInterval);
                subscriptions.Add(id, subscription);
                return id;
            }
        }

        internal void DeleteSubscription(uint subscriptionId)
        {
            lock (sync)
            {
                EnsureRunning();
                if (!subscriptions.Remove(subscriptionId, out ServerSubscription subscription))
                    throw new ServiceResultException(StatusCodes.BadSubscriptionIdInvalid);
                subscription.Timer.Dispose();
            }
        }

        /// <summary>
        /// Creates a monitored item whose first notification is the attribute's current value; an
        /// item whose attribute cannot be read is refused with the read's status.
        /// </summary>
        internal StatusCode CreateMonitoredItem(uint subscriptionId, MonitoredItemCreateRequest request)
        {
            lock (sync)
            {
                EnsureRunning();
                if (!subscriptions.TryGetValue(subscriptionId, out ServerSubscription subscription))
                    return StatusCodes.BadSubscriptionIdInvalid;

                DataValue current = Read(new ReadValueId { NodeId = request.NodeId, AttributeId = request.AttributeId }, TimestampsToReturn.Both);
                if (StatusCode.IsBad(current.StatusCode))
                    return current.StatusCode;

                Item item = new()
                {
                    ClientHandle = request.ClientHandle,
                    NodeId = request.NodeId,
                    AttributeId = request.AttributeId,
                    QueueSize = request.QueueSize,
                    DiscardOldest = request.DiscardOldest,
                    Reporting = request.MonitoringMode == MonitoringMode.Reporting
                };
                subscription.Items.Add(item);
                if (item.Reporting)
                    item.Queue.Enqueue(current);
                return StatusCodes.Good;
            }
        }

        private void Publish(ServerSubscription subscription)
        {
            // One publish at a time per subscription, so notifications keep their order.
            lock (subscription)
            {
                MonitoredItemNotificationCollection changes = [];
                lock (sync)
                {
                    foreach (Item item in subscription.Items)
                    {
                        while (item.Queue.Count > 0)
                            changes.Add(new MonitoredItemNotification { ClientHandle = item.ClientHandle, Value = item.Queue.Dequeue() });
                    }
                }
                // A cycle without changes publishes nothing here, whereas an OPC UA subscription
                // sends a keep-alive message after its keep-alive count of empty cycles.
                if (changes.Count > 0)
                    subscription.Publish(changes);
            }
        }
    }

    /// <summary>
    /// What a client asks for when it creates a monitored item.
    /// </summary>
    internal sealed record MonitoredItemCreateRequest(uint ClientHandle, NodeId NodeId, uint AttributeId,
        MonitoringMode MonitoringMode, uint QueueSize, bool DiscardOldest);
}
