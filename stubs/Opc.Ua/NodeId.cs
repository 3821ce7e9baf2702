// Stand-in for the OPC UA .NET stack: node ids, names, well-known ids, attribute ids and the enumerations
// of the built-in types and node classes.
namespace Opc.Ua
{
    /// <summary>
    /// The real BuiltInType also has Number, Integer, UInteger and Enumeration after
    /// DiagnosticInfo; this stub stops at DiagnosticInfo, so TypeInfo.GetBuiltInType gives Null for
    /// the standard ids i=26 to i=29.
    /// </summary>
    public enum BuiltInType
    {
        Null, Boolean, SByte, Byte, Int16, UInt16, Int32, UInt32, Int64, UInt64, Float, Double, String, DateTime,
        Guid, ByteString, XmlElement, NodeId, ExpandedNodeId, StatusCode, QualifiedName, LocalizedText,
        ExtensionObject, DataValue, Variant, DiagnosticInfo
    }

    [Flags]
    public enum NodeClass
    {
        Unspecified = 0,
        Object = 1,
        Variable = 2,
        Method = 4,
        ObjectType = 8,
        VariableType = 16,
        ReferenceType = 32,
        DataType = 64,
        View = 128
    }

    public enum BrowseDirection { Forward, Inverse, Both }

    public enum TimestampsToReturn { Source, Server, Both, Neither }

    public enum MonitoringMode { Disabled, Sampling, Reporting }

    public enum MessageSecurityMode { Invalid, None, Sign, SignAndEncrypt }

    public static class Attributes
    {
        public const uint NodeId = 1;
        public const uint NodeClass = 2;
        public const uint BrowseName = 3;
        public const uint DisplayName = 4;
        public const uint Value = 13;
        public const uint DataType = 14;
        public const uint ValueRank = 15;
        public const uint ArrayDimensions = 16;
        public const uint AccessLevel = 17;
        public const uint DataTypeDefinition = 23;
    }

    public static class ValueRanks
    {
        public const int Scalar = -1;
        public const int OneOrMoreDimensions = 0;
        public const int OneDimension = 1;
    }

    public static class ObjectIds
    {
        public static readonly NodeId RootFolder = new(84u);
        public static readonly NodeId ObjectsFolder = new(85u);
    }

    public static class DataTypeIds
    {
        public static readonly NodeId Structure = new(22u);
        public static readonly NodeId BaseDataType = new(24u);
    }

    public static class ReferenceTypeIds
    {
        public static readonly NodeId HierarchicalReferences = new(33u);
        public static readonly NodeId HasChild = new(34u);
        public static readonly NodeId Organizes = new(35u);
        public static readonly NodeId Aggregates = new(44u);
        public static readonly NodeId HasSubtype = new(45u);
        public static readonly NodeId HasProperty = new(46u);
        public static readonly NodeId HasComponent = new(47u);
    }

    /// <summary>
    /// A node's id: a namespace index and a numeric, string or GUID identifier, written as
    /// "ns=2;s=Name", "i=85" or "ns=1;g=...".
    /// </summary>
    public class NodeId : IEquatable<NodeId>
    {
        public static readonly NodeId Null = new(0u);

        public NodeId(uint value, ushort namespaceIndex = 0)
        {
            Identifier = value;
            NamespaceIndex = namespaceIndex;
        }

        /// <summary>
        /// Parses the text form; an empty text gives the null id.
        /// </summary>
        public NodeId(string text)
        {
            Identifier = 0u;
            if (string.IsNullOrEmpty(text))
                return;

            string rest = text;
            if (text.StartsWith("ns=", StringComparison.Ordinal))
            {
                int semicolon = text.IndexOf(';');
                if (semicolon < 0 || !ushort.TryParse(text[3..semicolon], out ushort ns))
                    throw Invalid(text);
                NamespaceIndex = ns;
                rest = text[(semicolon + 1)..];
            }

            // Opaque identifiers ("b=" with base64 text) are not accepted by this stub and throw
            // BadNodeIdInvalid, while the real parser reads them as byte string ids.
            if (rest.StartsWith("i=", StringComparison.Ordinal) && uint.TryParse(rest[2..], out uint number))
                Identifier = number;
            else if (rest.StartsWith("s=", StringComparison.Ordinal))
                Identifier = rest[2..];
            else if (rest.StartsWith("g=", StringComparison.Ordinal) && Guid.TryParse(rest[2..], out Guid guid))
                Identifier = guid;
            else
                throw Invalid(text);
        }

        public ushort NamespaceIndex { get; }
        public object Identifier { get; }

        private static ServiceResultException Invalid(string text) =>
            new(StatusCodes.BadNodeIdInvalid, $"Invalid node id '{text}'.");

        /// <summary>
        /// A GUID identifier is never null here, not even Guid.Empty in namespace 0, whereas the
        /// real NodeId treats an empty GUID as a null id.
        /// </summary>
        public static bool IsNull(NodeId nodeId) =>
            nodeId is null || nodeId.NamespaceIndex == 0 && (nodeId.Identifier is 0u || nodeId.Identifier is "");

        public bool Equals(NodeId other) =>
            other is not null && NamespaceIndex == other.NamespaceIndex && Equals(Identifier, other.Identifier);

        public override bool Equals(object obj) => obj is NodeId other ? Equals(other) :
            obj is ExpandedNodeId expanded && Equals((NodeId)expanded);

        public override int GetHashCode() => HashCode.Combine(NamespaceIndex, Identifier);

        public static bool operator ==(NodeId a, NodeId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(NodeId a, NodeId b) => !(a == b);

        public static implicit operator NodeId(string text) => new(text);

        public static explicit operator NodeId(ExpandedNodeId nodeId) => nodeId?.InnerNodeId;

        public override string ToString()
        {
            string prefix = NamespaceIndex > 0 ? $"ns={NamespaceIndex};" : "";
            return Identifier switch
            {
                uint number => prefix + "i=" + number,
                Guid guid => prefix + "g=" + guid,
                _ => prefix + "s=" + Identifier
            };
        }
    }

    /// <summary>
    /// A node id that may point into another server; here always into the local one.
    /// </summary>
    public class ExpandedNodeId : IEquatable<ExpandedNodeId>
    {
        public static readonly ExpandedNodeId Null = new(NodeId.Null);

        public ExpandedNodeId(NodeId nodeId)
        {
            InnerNodeId = nodeId ?? NodeId.Null;
        }

        /// <summary>
        /// Only a local node id is held in this stub, with no namespace URI or server index as in
        /// the real ExpandedNodeId. So ToNodeId returns it without consulting the table, where the
        /// real method resolves a namespace URI through the table and gives null for an id on
        /// another server.
        /// </summary>
        internal NodeId InnerNodeId { get; }
        public ushort NamespaceIndex => InnerNodeId.NamespaceIndex;
        public object Identifier => InnerNodeId.Identifier;

        public bool Equals(ExpandedNodeId other) => other is not null && InnerNodeId.Equals(other.InnerNodeId);
        public override bool Equals(object obj) => obj is ExpandedNodeId other ? Equals(other) : InnerNodeId.Equals(obj);
        public override int GetHashCode() => InnerNodeId.GetHashCode();

        public static implicit operator ExpandedNodeId(NodeId nodeId) => nodeId is null ? null : new(nodeId);

        /// <summary>
        /// Gets the local node id, its namespace index being one of the table's.
        /// </summary>
        public static NodeId ToNodeId(ExpandedNodeId nodeId, NamespaceTable namespaceTable) => nodeId?.InnerNodeId;

        public override string ToString() => InnerNodeId.ToString();
    }

    public class QualifiedName
    {
        public QualifiedName(string name, ushort namespaceIndex = 0)
        {
            Name = name;
            NamespaceIndex = namespaceIndex;
        }

        public string Name { get; }
        public ushort NamespaceIndex { get; }
        public override string ToString() => NamespaceIndex > 0 ? $"{NamespaceIndex}:{Name}" : Name;
    }

    public class LocalizedText
    {
        public LocalizedText(string text)
        {
            Text = text;
        }

        public string Text { get; }
        public override string ToString() => Text;
    }

    public static class TypeInfo
    {
        /// <summary>
        /// Gets the built-in type of a standard data type id (i=1 Boolean to i=25 DiagnosticInfo);
        /// any other data type gives Null.
        /// </summary>
        public static BuiltInType GetBuiltInType(NodeId dataTypeId) =>
            dataTypeId is { NamespaceIndex: 0, Identifier: uint id } && id <= (uint)BuiltInType.DiagnosticInfo
                ? (BuiltInType)id : BuiltInType.Null;

        /// <summary>
        /// Gets the .NET type that holds values of a built-in type with the value rank; null when
        /// the type has none.
        /// </summary>
        public static Type GetSystemType(BuiltInType builtInType, int valueRank)
        {
            // NodeId, QualifiedName, LocalizedText, ExtensionObject, Variant and the other
            // structured built-in types give null here, whereas the real TypeInfo maps them to
            // their stack classes.
            Type type = builtInType switch
            {
                BuiltInType.Boolean => typeof(bool),
                BuiltInType.SByte => typeof(sbyte),
                BuiltInType.Byte => typeof(byte),
                BuiltInType.Int16 => typeof(short),
                BuiltInType.UInt16 => typeof(ushort),
                BuiltInType.Int32 => typeof(int),
                BuiltInType.UInt32 => typeof(uint),
                BuiltInType.Int64 => typeof(long),
                BuiltInType.UInt64 => typeof(ulong),
                BuiltInType.Float => typeof(float),
                BuiltInType.Double => typeof(double),
                BuiltInType.String => typeof(string),
                BuiltInType.DateTime => typeof(DateTime),
                BuiltInType.Guid => typeof(Guid),
                BuiltInType.ByteString => typeof(byte[]),
                _ => null
            };
            return type != null && valueRank >= ValueRanks.OneOrMoreDimensions ? type.MakeArrayType() : type;
        }
    }
}
