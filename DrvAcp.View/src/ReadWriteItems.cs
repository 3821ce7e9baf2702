/*
 * Holds, as observable view-model objects, the settings of one variable to read (ReadItem) and one
 * to write (WriteItem): a data type name, an array flag, structure fields and node identifiers.
 * The two classes repeat the same logic. Setting DataType recomputes IsStruct. ReadPayloadType
 * maps the type name through KnownTypes.Types to a payload type, adding or clearing the array bit
 * according to IsArray. GetDataTypeByArray replaces an ARRAY_ type name with its element name and
 * writes that name back to DataType, so a later ReadPayloadType looks up the element name instead
 * of the array name.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Scada.Comm.Drivers.DrvAcp.Common;
using Scada.Comm.Drivers.DrvAcp.Runtime;
using Scada.Comm.Drivers.DrvAcp.View.Models;
using Scada.Transport;

namespace Scada.Comm.Drivers.DrvAcp.View;

public partial class ReadItem : ObservableObject
{
    [ObservableProperty] private bool _active;
    /// <summary>
    /// Setting this through the generated DataType property runs OnDataTypeChanged, which keeps
    /// IsStruct in step with it.
    /// </summary>
    [ObservableProperty] private string _DataType;
    [ObservableProperty] private int _DataLen;
    [ObservableProperty] private string _displayName;
    [ObservableProperty] private string _Explain;
    [ObservableProperty] private int _Id;
    [ObservableProperty] private bool _isArray;
    [ObservableProperty] private NodeType _NodeTypeIndex;
    [ObservableProperty] private int _PathNodeId;
    [ObservableProperty] private acp_idl.PlcAccess.VarQueryNodeType _QueryNodeType;
    [ObservableProperty] private string _ShowDataType;
    [ObservableProperty] private string _tagCode;
    [ObservableProperty] private string _varName;
    [ObservableProperty] private bool _IsStruct;

    /// <summary>
    /// The members of a structure variable, which the driver reads into a generated class.
    /// </summary>
    [ObservableProperty] private List<Field> _Fields = new();

    /// <summary>
    /// The driver takes a variable of type STRUCT as a structure, so the flag follows the type.
    /// </summary>
    partial void OnDataTypeChanged(string value) => IsStruct = value == "STRUCT";

    /// <summary>
    /// Returns Unknown when DataType is null or is not a key in KnownTypes.Types.
    /// </summary>
    public PayloadType ReadPayloadType()
    {
        if (DataType == null) return PayloadType.Unknown;

        // The name must match a key exactly; a name missing from the table falls through to
        // Unknown below.
        if (KnownTypes.Types.TryGetValue(DataType, out var dest))
        {
            var payloadType = dest.Item2.GetPayloadType();
            // JSON (a structure) is returned as it is, without the array bit being set or cleared.
            if (payloadType == PayloadType.JSON) return PayloadType.JSON;
            // For an array, PayloadType.ARRAY is ORed in. Otherwise the mask 0x7fffffff keeps only
            // the low 31 bits, clearing the top bit of whatever the table entry gave.
            return IsArray ? payloadType | PayloadType.ARRAY : payloadType & (PayloadType)0x7fffffff;
        }

        return PayloadType.Unknown;
    }

    public string GetDataTypeByArray()
    {
        var typeName = DataType;
        // When IsArray is false, the name is returned without writing DataType, so an ARRAY_ name
        // stays unchanged.
        if (!IsArray) return DataType;
        // Only a name found in KnownTypes.Types is mapped. Each test is an exact, case-sensitive
        // comparison, and at most one of them can match.
        if (KnownTypes.Types.TryGetValue(DataType, out _))
        {
            if (DataType.Equals("ARRAY_BOOL")) typeName = "BOOL";
            if (DataType.Equals("ARRAY_WORD")) typeName = "WORD";
            if (DataType.Equals("ARRAY_DWORD")) typeName = "DWORD";
            if (DataType.Equals("ARRAY_LWORD")) typeName = "LWORD";
            if (DataType.Equals("ARRAY_USINT")) typeName = "USINT";
            if (DataType.Equals("ARRAY_UINT")) typeName = "UINT";
            if (DataType.Equals("ARRAY_UDINT")) typeName = "UDINT";
            if (DataType.Equals("ARRAY_ULINT")) typeName = "ULINT";
            if (DataType.Equals("ARRAY_SINT")) typeName = "SINT";
            if (DataType.Equals("ARRAY_INT")) typeName = "INT";
            if (DataType.Equals("ARRAY_DINT")) typeName = "DINT";
            if (DataType.Equals("ARRAY_LINT")) typeName = "LINT";
            if (DataType.Equals("ARRAY_REAL")) typeName = "REAL";
            if (DataType.Equals("ARRAY_LREAL")) typeName = "LREAL";
            if (DataType.Equals("ARRAY_STRING")) typeName = "STRING";
        }

        // This overwrites DataType only for the ARRAY_ names listed; any other type name, such as
        // an element name left by an earlier call, is kept as it is.
        DataType = typeName;
        // Example: DataType "ARRAY_REAL" with IsArray true returns "REAL" and sets DataType to
        // "REAL", which leaves IsStruct false. A second call finds nothing to map and returns
        // "REAL" again.
        return typeName;
    }
}

public partial class WriteItem : ObservableObject
{
    [ObservableProperty] private int _cmdNum;
    [ObservableProperty] private string _cmdCode;
    /// <summary>
    /// As in ReadItem, assigning DataType through its property triggers OnDataTypeChanged below.
    /// </summary>
    [ObservableProperty] private string _DataType;
    [ObservableProperty] private int _DataLen;
    [ObservableProperty] private string _displayName;
    [ObservableProperty] private string _Explain;
    [ObservableProperty] private int _Id;
    [ObservableProperty] private bool _IsArray;
    [ObservableProperty] private bool _isMethod;
    [ObservableProperty] private NodeType _NodeTypeIndex;
    [ObservableProperty] private int _PathNodeId;
    [ObservableProperty] private acp_idl.PlcAccess.VarQueryNodeType _QueryNodeType;
    [ObservableProperty] private string _ShowDataType;
    [ObservableProperty] private string _varName;
    [ObservableProperty] private bool _IsStruct;
    [ObservableProperty] private List<Field> _Fields = new();

    /// <summary>
    /// Only the exact name STRUCT marks the command variable as a structure; any other value, null
    /// included, clears IsStruct.
    /// </summary>
    partial void OnDataTypeChanged(string value) => IsStruct = value == "STRUCT";

    /// <summary>
    /// Same mapping as ReadItem.ReadPayloadType, driven by this item's DataType and IsArray, with
    /// Unknown for a null or unlisted name.
    /// </summary>
    public PayloadType ReadPayloadType()
    {
        if (DataType == null) return PayloadType.Unknown;

        if (KnownTypes.Types.TryGetValue(DataType, out var dest))
        {
            var payloadType = dest.Item2.GetPayloadType();
            if (payloadType == PayloadType.JSON) return PayloadType.JSON;
            return IsArray ? payloadType | PayloadType.ARRAY : payloadType & (PayloadType)0x7fffffff;
        }

        return PayloadType.Unknown;
    }

    /// <summary>
    /// Mirrors ReadItem.GetDataTypeByArray: an array item's ARRAY_ name becomes its element name.
    /// </summary>
    public string GetDataTypeByArray()
    {
        var typeName = DataType;
        if (!IsArray) return DataType;
        if (KnownTypes.Types.TryGetValue(DataType, out _))
        {
            if (DataType.Equals("ARRAY_BOOL")) typeName = "BOOL";
            if (DataType.Equals("ARRAY_WORD")) typeName = "WORD";
            if (DataType.Equals("ARRAY_DWORD")) typeName = "DWORD";
            if (DataType.Equals("ARRAY_LWORD")) typeName = "LWORD";
            if (DataType.Equals("ARRAY_USINT")) typeName = "USINT";
            if (DataType.Equals("ARRAY_UINT")) typeName = "UINT";
            if (DataType.Equals("ARRAY_UDINT")) typeName = "UDINT";
            if (DataType.Equals("ARRAY_ULINT")) typeName = "ULINT";
            if (DataType.Equals("ARRAY_SINT")) typeName = "SINT";
            if (DataType.Equals("ARRAY_INT")) typeName = "INT";
            if (DataType.Equals("ARRAY_DINT")) typeName = "DINT";
            if (DataType.Equals("ARRAY_LINT")) typeName = "LINT";
            if (DataType.Equals("ARRAY_REAL")) typeName = "REAL";
            if (DataType.Equals("ARRAY_LREAL")) typeName = "LREAL";
            if (DataType.Equals("ARRAY_STRING")) typeName = "STRING";
        }

        // Writing DataType raises property change and reruns OnDataTypeChanged, and
        // ReadPayloadType then looks up the element name.
        DataType = typeName;
        return typeName;
    }
}
