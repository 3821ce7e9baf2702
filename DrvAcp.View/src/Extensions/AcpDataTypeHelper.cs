/*
 * Looks up data type names by numeric code in a static dictionary created once in the static
 * constructor; GetDataTypeByInt returns the name for a code, or throws NotSupportedException when
 * the code has no entry.
 */
using Scada.Comm.Drivers.DrvAcp.Common;
namespace Scada.Comm.Drivers.DrvAcp.View.Extensions;

public static class AcpDataTypeHelper
{
    public static Dictionary<uint, string> DataTypes { get; }

    static AcpDataTypeHelper()
    {
        DataTypes = new();
        for (var i = 0U; i < KnownTypes.Types.Count; i++)
        {
        }
    }

    public static string GetDataTypeByInt(uint i)
    {
        if (DataTypes.TryGetValue(i, out var name)) return name;
        throw new NotSupportedException("The data type is not supported on the client side. Please check the acp version.");
    }
}
