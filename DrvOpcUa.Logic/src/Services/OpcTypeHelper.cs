/*
 * Maps an OPC UA variable's built-in type, value rank and array dimensions to the .NET type that
 * JSON values are converted into. InferDotNetType takes the scalar type from BuiltInToDotNet, then
 * turns it into an array type when the variable is declared as an array.
 */
namespace Scada.Comm.Drivers.DrvOpcUa.Logic.Services;

internal static class OpcTypeHelper
{
    public static Type? InferDotNetType(Scada.Comm.Drivers.DrvOpcUa.Logic.models.VarTypeMeta meta)
    {
        Type? baseType = BuiltInToDotNet(meta.BuiltInType);
        // An unsupported element type returns null before any array check, so an array of such a
        // type is also rejected.
        if (baseType is null)
        {
            return null;
        }

        // ByteString arrays map to an array of byte arrays (byte[][]).
        if (meta.BuiltInType == Opc.Ua.BuiltInType.ByteString &&
            (meta.ValueRank >= Opc.Ua.ValueRanks.OneDimension || (meta.ArrayDimensions != null && meta.ArrayDimensions.Length > 0)))
        {
            return typeof(byte[][]);
        }

        // Regular arrays: return native array (e.g. Int32[] for Int32 with rank >= 1)
        if (meta.ValueRank >= Opc.Ua.ValueRanks.OneDimension || (meta.ArrayDimensions != null && meta.ArrayDimensions.Length > 0))
        {
            // MakeArrayType() always gives a one-dimensional array, so a variable with ValueRank 2
            // and Int32 elements still yields int[], not int[,].
            return baseType.MakeArrayType();
        }

        // Reached when ValueRank is below 1 and no ArrayDimensions are declared.
        return baseType;
    }

    public static Type? BuiltInToDotNet(Opc.Ua.BuiltInType t)
    {
        // Built-in types not listed, such as NodeId or ExtensionObject, return null, which makes
        // TryConvertJson fail.
        return t switch
        {
            Opc.Ua.BuiltInType.Boolean => typeof(bool),
            Opc.Ua.BuiltInType.SByte   => typeof(sbyte),
            Opc.Ua.BuiltInType.Byte    => typeof(byte),
            Opc.Ua.BuiltInType.Int16   => typeof(short),
            Opc.Ua.BuiltInType.UInt16  => typeof(ushort),
            Opc.Ua.BuiltInType.Int32   => typeof(int),
            Opc.Ua.BuiltInType.UInt32  => typeof(uint),
            Opc.Ua.BuiltInType.Int64   => typeof(long),
            Opc.Ua.BuiltInType.UInt64  => typeof(ulong),
            Opc.Ua.BuiltInType.Float   => typeof(float),
            Opc.Ua.BuiltInType.Double  => typeof(double),
            Opc.Ua.BuiltInType.String  => typeof(string),
            Opc.Ua.BuiltInType.DateTime=> typeof(DateTime),
            Opc.Ua.BuiltInType.Guid    => typeof(Guid),
            Opc.Ua.BuiltInType.ByteString => typeof(byte[]),
            _ => null
        };
    }
}
