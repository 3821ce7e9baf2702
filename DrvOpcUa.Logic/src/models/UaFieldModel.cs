using Opc.Ua;

namespace Scada.Comm.Drivers.DrvOpcUa.Logic.models
{
    // ---------------- Domain: Types ----------------
    internal sealed class UaFieldModel
    {
        public string Name { get; set; } = "";
        public UaFieldKind Kind { get; set; }
        /// <summary>
        /// Built-in fields carry the standard type id; structure and enum fields carry their own
        /// data type id.
        /// </summary>
        public NodeId DataTypeId { get; set; } = NodeId.Null; // pl. builtin -> virtual TypeId, struct/enum -> custom
        public BuiltInType BuiltIn { get; set; } = BuiltInType.Null; // konverziós helpereknek hasznos
        public bool IsArray { get; set; }
        public bool IsOptional { get; set; }                 // Union: optional mező
        /// <summary>
        /// Set only for union fields, counting from 1 among the alternatives.
        /// </summary>
        public int? SwitchIndex { get; set; }                 // Union 1..N (optional index)
    }
}
