// Stand-in for the OPC UA .NET stack's complex type system: reads the server's structure data type
// definitions and builds a .NET type for each, which encodes and decodes the structure's values.
using System.Collections.Concurrent;
using System.Reflection;
using System.Reflection.Emit;

namespace Opc.Ua.Client.ComplexTypes
{
    public class ComplexTypeSystem
    {
        private static readonly ModuleBuilder Module = AssemblyBuilder
            .DefineDynamicAssembly(new AssemblyName("Opc.Ua.ComplexTypes.Generated"), AssemblyBuilderAccess.Run)
            .DefineDynamicModule("Generated");
        private static int typeSetCount;

        private readonly ISession session;

        public ComplexTypeSystem(ISession session)
        {
            this.session = session;
        }

        /// <summary>
        /// Loads the structure types below Structure: browses them, reads each one's
        /// DataTypeDefinition, builds its type and registers it in the session's factory under its
        /// data type id and its binary encoding id.
        /// </summary>
        public Task<bool> Load(bool onlyEnumTypes = false, bool throwOnError = false, CancellationToken ct = default)
        {
            // With onlyEnumTypes set, this stub returns true without loading anything, whereas the
            // OPC UA stack loads the server's enumeration types in that case.
            if (onlyEnumTypes)
                return Task.FromResult(true);
            try
            {
                // The stub builds types only for structure definitions and does every browse and
                // read synchronously before it hands back a completed task. The stack's Load is
                // asynchronous and also builds enumeration types.
                Dictionary<NodeId, (string Name, StructureDefinition Definition)> definitions = [];
                CollectDefinitions(DataTypeIds.Structure, definitions, ct);

                string typeSet = "Opc.Ua.ComplexTypes.Set" + Interlocked.Increment(ref typeSetCount);
                Dictionary<NodeId, Type> built = [];
                foreach (NodeId typeId in definitions.Keys)
                    BuildType(typeId, definitions, built, typeSet);
                return Task.FromResult(true);
            }
            catch (Exception) when (!throwOnError)
            {
                return Task.FromResult(false);
            }
        }

        private void CollectDefinitions(NodeId parentId, Dictionary<NodeId, (string, StructureDefinition)> definitions, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            ReferenceDescriptionCollection subtypes = new Browser(session)
            {
                ReferenceTypeId = ReferenceTypeIds.HasSubtype,
                IncludeSubtypes = false,
                NodeClassMask = (int)NodeClass.DataType
            }.Browse(parentId);

            foreach (ReferenceDescription subtype in subtypes)
            {
                NodeId typeId = (NodeId)subtype.NodeId;
                session.Read(null, 0, TimestampsToReturn.Neither,
                    [new ReadValueId { NodeId = typeId, AttributeId = Attributes.DataTypeDefinition }], out DataValueCollection results, out _);
                if (StatusCode.IsGood(results[0].StatusCode) && results[0].Value is ExtensionObject { Body: StructureDefinition definition })
                    definitions[typeId] = (subtype.BrowseName.Name, definition);
                CollectDefinitions(typeId, definitions, ct);
            }
        }

        private Type BuildType(NodeId typeId, Dictionary<NodeId, (string Name, StructureDefinition Definition)> definitions,
            Dictionary<NodeId, Type> built, string typeSet)
        {
            if (built.TryGetValue(typeId, out Type type))
                return type;

            (string name, StructureDefinition definition) = definitions[typeId];
            // The stub ignores the definition's StructureType, so structures with optional fields
            // and unions get this plain base and have every field encoded. The stack gives those
            // kinds their own base classes.
            TypeBuilder typeBuilder = Module.DefineType(typeSet + "." + name, TypeAttributes.Public | TypeAttributes.Class, typeof(BaseComplexType));
            List<(StructureField Field, BuiltInType BuiltInType, string Property)> fields = [];

            foreach (StructureField field in definition.Fields)
            {
                BuiltInType builtInType = TypeInfo.GetBuiltInType(field.DataType);
                Type fieldType = builtInType == BuiltInType.Null
                    ? BuildType(field.DataType, definitions, built, typeSet)
                    : TypeInfo.GetSystemType(builtInType, field.ValueRank);
                DefineProperty(typeBuilder, field.Name, fieldType);
                fields.Add((field, builtInType, field.Name));
            }

            type = typeBuilder.CreateType();
            BaseComplexType.Register(type, new BaseComplexType.StructureInfo(typeId, definition.DefaultEncodingId,
                fields.Select(f => (f.Field.Name, f.BuiltInType, f.Field.ValueRank, type.GetProperty(f.Property))).ToList()));
            session.Factory.AddEncodeableType(typeId, type);
            session.Factory.AddEncodeableType(definition.DefaultEncodingId, type);
            built[typeId] = type;
            return type;
        }

        private static void DefineProperty(TypeBuilder typeBuilder, string name, Type type)
        {
            FieldBuilder field = typeBuilder.DefineField("_" + name, type, FieldAttributes.Private);
            PropertyBuilder property = typeBuilder.DefineProperty(name, PropertyAttributes.None, type, null);
            const MethodAttributes accessor = MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig;

            MethodBuilder getter = typeBuilder.DefineMethod("get_" + name, accessor, type, Type.EmptyTypes);
            ILGenerator il = getter.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldfld, field);
            il.Emit(OpCodes.Ret);

            MethodBuilder setter = typeBuilder.DefineMethod("set_" + name, accessor, null, [type]);
            il = setter.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Stfld, field);
            il.Emit(OpCodes.Ret);

            property.SetGetMethod(getter);
            property.SetSetMethod(setter);
        }
    }

    /// <summary>
    /// Base of the built structure types: encodes and decodes the fields in definition order.
    /// </summary>
    public class BaseComplexType : IEncodeable
    {
        internal sealed record StructureInfo(NodeId TypeId, NodeId BinaryEncodingId,
            List<(string Name, BuiltInType BuiltInType, int ValueRank, PropertyInfo Property)> Fields);

        private static readonly ConcurrentDictionary<Type, StructureInfo> Infos = new();

        internal static void Register(Type type, StructureInfo info) => Infos[type] = info;

        private StructureInfo Info => Infos[GetType()];

        public ExpandedNodeId TypeId => Info.TypeId;
        public ExpandedNodeId BinaryEncodingId => Info.BinaryEncodingId;
        public ExpandedNodeId XmlEncodingId => ExpandedNodeId.Null;

        public virtual void Encode(IEncoder encoder)
        {
            foreach (var (name, builtInType, valueRank, property) in Info.Fields)
            {
                object value = property.GetValue(this);
                if (builtInType == BuiltInType.Null)
                    encoder.WriteEncodeable(name, (IEncodeable)value, property.PropertyType);
                else
                    encoder.WriteField(name, value, builtInType, valueRank);
            }
        }

        public virtual void Decode(IDecoder decoder)
        {
            foreach (var (name, builtInType, valueRank, property) in Info.Fields)
            {
                property.SetValue(this, builtInType == BuiltInType.Null
                    ? decoder.ReadEncodeable(name, property.PropertyType)
                    : decoder.ReadField(name, builtInType, valueRank));
            }
        }
    }
}
