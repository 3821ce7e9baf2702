// Stand-in for the OPC UA .NET stack: extension objects, encodeable types, their factory and message
// context, the binary encoder and decoder, and the structure definitions a server publishes for its
// data types.
using System.Text;

namespace Opc.Ua
{
    /// <summary>
    /// A structure value: its type or encoding id and a body, either the encoded bytes or a decoded object.
    /// </summary>
    public class ExtensionObject
    {
        public ExtensionObject()
        {
            TypeId = ExpandedNodeId.Null;
        }

        public ExtensionObject(ExpandedNodeId typeId, object body)
        {
            TypeId = typeId;
            Body = body;
        }

        public ExpandedNodeId TypeId { get; set; }
        public object Body { get; set; }
    }

    public interface IEncodeable
    {
        ExpandedNodeId TypeId { get; }
        ExpandedNodeId BinaryEncodingId { get; }
        ExpandedNodeId XmlEncodingId { get; }
        void Encode(IEncoder encoder);
        void Decode(IDecoder decoder);
    }

    public interface IEncoder : IDisposable
    {
        /// <summary>
        /// Writes a value of a built-in type, an array when the value rank is one or more.
        /// </summary>
        void WriteField(string fieldName, object value, BuiltInType builtInType, int valueRank);
        void WriteEncodeable(string fieldName, IEncodeable value, Type systemType);
        void Close();
    }

    public interface IDecoder : IDisposable
    {
        object ReadField(string fieldName, BuiltInType builtInType, int valueRank);
        IEncodeable ReadEncodeable(string fieldName, Type systemType);
    }

    public interface IEncodeableFactory
    {
        Type GetSystemType(ExpandedNodeId typeId);
        void AddEncodeableType(ExpandedNodeId typeId, Type systemType);
    }

    /// <summary>
    /// Maps type and encoding ids to the .NET types that encode and decode them.
    /// </summary>
    public class EncodeableFactory : IEncodeableFactory
    {
        private readonly Dictionary<ExpandedNodeId, Type> types = [];

        public static EncodeableFactory GlobalFactory { get; } = new();

        public Type GetSystemType(ExpandedNodeId typeId)
        {
            lock (types)
                return typeId != null && types.TryGetValue(typeId, out Type type) ? type : null;
        }

        public void AddEncodeableType(ExpandedNodeId typeId, Type systemType)
        {
            lock (types)
                types[typeId] = systemType;
        }
    }

    public class StringTable
    {
        private readonly List<string> strings = [];

        public void Append(string value) => strings.Add(value);
    }

    /// <summary>
    /// The server's namespace URIs; index 0 is the OPC UA namespace.
    /// </summary>
    public class NamespaceTable : StringTable
    {
        public const string OpcUaNamespace = "http://opcfoundation.org/UA/";

        public NamespaceTable()
        {
            Append(OpcUaNamespace);
        }
    }

    public interface IServiceMessageContext
    {
        IEncodeableFactory Factory { get; }
        NamespaceTable NamespaceUris { get; }
        StringTable ServerUris { get; }
    }

    public class ServiceMessageContext : IServiceMessageContext
    {
        public IEncodeableFactory Factory { get; set; } = EncodeableFactory.GlobalFactory;
        public NamespaceTable NamespaceUris { get; set; } = new();
        public StringTable ServerUris { get; set; } = new();
    }

    public enum StructureType { Structure, StructureWithOptionalFields, Union }

    public class StructureField
    {
        public string Name { get; set; }
        public NodeId DataType { get; set; }
        public int ValueRank { get; set; } = ValueRanks.Scalar;
    }

    /// <summary>
    /// The fields of a structure data type in encoding order, the DataTypeDefinition attribute of its node.
    /// </summary>
    public class StructureDefinition
    {
        public NodeId DefaultEncodingId { get; set; }
        public NodeId BaseDataType { get; set; } = DataTypeIds.Structure;
        public StructureType StructureType { get; set; }
        public List<StructureField> Fields { get; set; } = [];
    }

    /// <summary>
    /// Writes values in the OPC UA binary encoding: little-endian numbers, length-prefixed strings,
    /// byte strings and arrays (-1 for null), times as 100 ns ticks since 1601.
    /// </summary>
    public class BinaryEncoder : IEncoder
    {
        internal static readonly long TimeBase = new DateTime(1601, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks;
        private readonly BinaryWriter writer;

        /// <summary>
        /// The message context is ignored in this stub, which only handles types that need no
        /// namespace table or factory; the real encoder takes those from the context.
        /// </summary>
        public BinaryEncoder(Stream stream, IServiceMessageContext context, bool leaveOpen)
        {
            writer = new BinaryWriter(stream, Encoding.UTF8, leaveOpen);
        }

        public void WriteField(string fieldName, object value, BuiltInType builtInType, int valueRank)
        {
            if (valueRank < ValueRanks.OneOrMoreDimensions)
            {
                WriteScalar(value, builtInType);
                return;
            }

            Array array = (Array)value;
            writer.Write(array?.Length ?? -1);
            if (array != null)
            {
                foreach (object item in array)
                    WriteScalar(item, builtInType);
            }
        }

        public void WriteEncodeable(string fieldName, IEncodeable value, Type systemType)
        {
            (value ?? (IEncodeable)Activator.CreateInstance(systemType)).Encode(this);
        }

        private void WriteScalar(object value, BuiltInType builtInType)
        {
            switch (builtInType)
            {
                case BuiltInType.Boolean: writer.Write((bool)value); break;
                case BuiltInType.SByte: writer.Write((sbyte)value); break;
                case BuiltInType.Byte: writer.Write((byte)value); break;
                case BuiltInType.Int16: writer.Write((short)value); break;
                case BuiltInType.UInt16: writer.Write((ushort)value); break;
                case BuiltInType.Int32: writer.Write((int)value); break;
                case BuiltInType.UInt32: writer.Write((uint)value); break;
                case BuiltInType.Int64: writer.Write((long)value); break;
                case BuiltInType.UInt64: writer.Write((ulong)value); break;
                case BuiltInType.Float: writer.Write((float)value); break;
                case BuiltInType.Double: writer.Write((double)value); break;
                case BuiltInType.String: WriteBytes(value == null ? null : Encoding.UTF8.GetBytes((string)value)); break;
                case BuiltInType.DateTime:
                    writer.Write(Math.Max(0, ((DateTime)value).ToUniversalTime().Ticks - TimeBase));
                    break;
                case BuiltInType.Guid: writer.Write(((Guid)value).ToByteArray()); break;
                case BuiltInType.ByteString: WriteBytes((byte[])value); break;
                // Every built-in type from XmlElement on (NodeId, QualifiedName, ExtensionObject,
                // Variant and the rest) throws BadEncodingError in this stub, whereas the real
                // binary encoder writes all of them.
                default:
                    throw new ServiceResultException(StatusCodes.BadEncodingError, $"Cannot encode {builtInType}.");
            }
        }

        private void WriteBytes(byte[] bytes)
        {
            writer.Write(bytes?.Length ?? -1);
            if (bytes != null)
                writer.Write(bytes);
        }

        public void Close() => writer.Flush();

        public void Dispose()
        {
            Close();
            writer.Dispose();
        }
    }

    /// <summary>
    /// Reads values written by <see cref="BinaryEncoder"/>; reading past the end throws.
    /// </summary>
    public class BinaryDecoder : IDecoder
    {
        private readonly BinaryReader reader;

        public BinaryDecoder(Stream stream, IServiceMessageContext context, bool leaveOpen)
        {
            reader = new BinaryReader(stream, Encoding.UTF8, leaveOpen);
        }

        public object ReadField(string fieldName, BuiltInType builtInType, int valueRank)
        {
            if (valueRank < ValueRanks.OneOrMoreDimensions)
                return ReadScalar(builtInType);

            int length = reader.ReadInt32();
            if (length < 0)
                return null;

            Array array = Array.CreateInstance(TypeInfo.GetSystemType(builtInType, ValueRanks.Scalar), length);
            for (int i = 0; i < length; i++)
                array.SetValue(ReadScalar(builtInType), i);
            return array;
        }

        public IEncodeable ReadEncodeable(string fieldName, Type systemType)
        {
            var value = (IEncodeable)Activator.CreateInstance(systemType);
            value.Decode(this);
            return value;
        }

        private object ReadScalar(BuiltInType builtInType)
        {
            // A scalar of a type from XmlElement on throws BadDecodingError here, unlike the real
            // decoder; an array of one fails earlier, at Array.CreateInstance, because
            // GetSystemType gives no element type. A stored 0 for a DateTime decodes here to
            // 1601-01-01 UTC, whereas the OPC UA binary encoding reads 0 as the earliest
            // representable time, which the real decoder returns as DateTime.MinValue. So
            // DateTime.MinValue, clamped to 0 by the encoder, comes back as 1601-01-01.
            return builtInType switch
            {
                BuiltInType.Boolean => reader.ReadBoolean(),
                BuiltInType.SByte => reader.ReadSByte(),
                BuiltInType.Byte => reader.ReadByte(),
                BuiltInType.Int16 => reader.ReadInt16(),
                BuiltInType.UInt16 => reader.ReadUInt16(),
                BuiltInType.Int32 => reader.ReadInt32(),
                BuiltInType.UInt32 => reader.ReadUInt32(),
                BuiltInType.Int64 => reader.ReadInt64(),
                BuiltInType.UInt64 => reader.ReadUInt64(),
                BuiltInType.Float => reader.ReadSingle(),
                BuiltInType.Double => reader.ReadDouble(),
                BuiltInType.String => ReadBytes() is byte[] text ? Encoding.UTF8.GetString(text) : null,
                BuiltInType.DateTime => new DateTime(BinaryEncoder.TimeBase + reader.ReadInt64(), DateTimeKind.Utc),
                BuiltInType.Guid => new Guid(ReadExactly(16)),
                BuiltInType.ByteString => ReadBytes(),
                _ => throw new ServiceResultException(StatusCodes.BadDecodingError, $"Cannot decode {builtInType}.")
            };
        }

        private byte[] ReadBytes()
        {
            int length = reader.ReadInt32();
            return length < 0 ? null : ReadExactly(length);
        }

        private byte[] ReadExactly(int length)
        {
            byte[] bytes = reader.ReadBytes(length);
            return bytes.Length == length ? bytes : throw new EndOfStreamException();
        }

        public void Dispose() => reader.Dispose();
    }
}
