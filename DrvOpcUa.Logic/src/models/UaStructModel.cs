/*
 * Describes a structure or union data type by type id, name and ordered field models.
 */
using Opc.Ua;

namespace Scada.Comm.Drivers.DrvOpcUa.Logic.models
{


    internal sealed class UaStructModel
    {
        public NodeId TypeId { get; set; } = NodeId.Null;
        public string Name { get; set; } = "";
        public bool IsUnion { get; set; }
        public List<UaFieldModel> Fields { get; } = new();
    }
}
