namespace Scada.Comm.Drivers.DrvOpcUa.Logic.Services;

internal sealed partial class OpcStructAggregator
{
    /// <summary>
    /// True when the data type is Structure or one of its subtypes, found by following the inverse
    /// HasSubtype references up from the data type.
    /// </summary>
    private static bool IsStructureDataType(Opc.Ua.Client.ISession session, Opc.Ua.NodeId dataTypeId)
    {
        var current = dataTypeId;
        while (!Opc.Ua.NodeId.IsNull(current))
        {
            if (current == Opc.Ua.DataTypeIds.Structure)
            {
                return true;
            }

            session.Browse(null, null, current, 0, Opc.Ua.BrowseDirection.Inverse, Opc.Ua.ReferenceTypeIds.HasSubtype,
                false, (uint)Opc.Ua.NodeClass.DataType, out _, out var supertypes);
            current = supertypes.Count > 0 ? (Opc.Ua.NodeId)supertypes[0].NodeId : null;
        }
        return false;
    }
}
