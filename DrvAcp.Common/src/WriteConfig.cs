using System.Xml;
using acp_idl.PlcAccess;
using Scada.Comm.Config;
using Scada.Comm.Drivers.DrvAcp.Runtime;
using Scada.Transport;

namespace Scada.Comm.Drivers.DrvAcp.Common;

/// <summary>
/// One write command's settings. Struct members live in the inherited Fields list and round-trip
/// through a nested fields element.
/// </summary>
public class WriteConfig:FieldList
{
	
	public string DisplayName { get; set; }
	
	/// <summary>
	/// 指令编号
	/// </summary>
	public int CmdNum { get; set; }
	
	/// <summary>
	/// 指令编码
	/// </summary>
	public string CmdCode { get; set; }
	
	/// <summary>
	/// 变量名称
	/// </summary>
	public string VarName { get; set; }
	
	/// <summary>
	/// 变量数据类型编码
	/// </summary>
	public string DataType { get; set; }
	
	public bool IsMethod { get; set; }
	
	public bool IsStruct { get; set; }


	/// <summary>
	/// 查询节点
	/// </summary>
	public VarQueryNodeType QueryNodeType { get; set; }

	public int NodeTypeIndex { get; set; }
	
	public int Id { get; set; }
	
	public int PathNodeId { get; set; }

	public string Explain { get; set; }
	
	/// <summary>
	/// Controls the array flag in ReadPayloadType and whether the ARRAY_ name conversions change
	/// anything.
	/// </summary>
	public bool IsArray { get; set; }
	
	public int DataLen { get; set; }
	
	public void LoadFromXml(XmlElement xmlElem)
	{
		DisplayName = xmlElem.GetAttrAsString("displayName");
		CmdNum = xmlElem.GetAttrAsInt("cmdNum");
		CmdCode = xmlElem.GetAttrAsString("cmdCode");
		VarName = xmlElem.GetAttrAsString("varName");
		DataType = xmlElem.GetAttrAsString("dataType");
		IsMethod = xmlElem.GetAttrAsBool("isMethod");
		QueryNodeType = xmlElem.GetAttrAsEnum<VarQueryNodeType>("queryNodeType");
		Id = xmlElem.GetAttrAsInt("id");
		PathNodeId = xmlElem.GetAttrAsInt("pathNodeId");
		Explain = xmlElem.GetAttrAsString("explain");
		NodeTypeIndex = xmlElem.GetAttrAsInt("nodeTypeIndex");
		IsArray = xmlElem.GetAttrAsBool("isArray");
		IsStruct = xmlElem.GetAttrAsBool("isStruct");
		DataLen = xmlElem.GetAttrAsInt("dataLen");
		LoadFieldsFromXml(xmlElem);
	}

	public void SaveToXml(XmlElement xmlElem)
	{
		xmlElem.SetAttribute("displayName", DisplayName);
		xmlElem.SetAttribute("cmdNum", CmdNum);
		xmlElem.SetAttribute("cmdCode", CmdCode);
		xmlElem.SetAttribute("varName", VarName);
		xmlElem.SetAttribute("dataType", DataType);
		xmlElem.SetAttribute("isMethod", IsMethod);
		xmlElem.SetAttribute("queryNodeType", QueryNodeType);
		xmlElem.SetAttribute("id", Id);
		xmlElem.SetAttribute("pathNodeId", PathNodeId);
		xmlElem.SetAttribute("explain", Explain);
		xmlElem.SetAttribute("nodeTypeIndex", NodeTypeIndex);
		xmlElem.SetAttribute("isArray", IsArray);
		xmlElem.SetAttribute("isStruct", IsStruct);
		xmlElem.SetAttribute("dataLen", DataLen);
		SaveFieldsToXml(xmlElem);
	}

	/// <summary>
	/// A name missing from KnownTypes gives Unknown. JSON is returned as is, even for arrays. For
	/// every other type the IsArray bit is set or cleared to match IsArray.
	/// </summary>
	public PayloadType ReadPayloadType()
	{
		if (KnownTypes.Types.TryGetValue(DataType, out var value))
		{
			PayloadType payloadType = value.Item2.GetPayloadType();
			if (payloadType == PayloadType.JSON)
			{
				return PayloadType.JSON;
			}
			if (IsArray)
			{
				return payloadType | PayloadType.ARRAY;
			}
			return payloadType & ~PayloadType.ARRAY;
		}

		return PayloadType.Unknown;
	}

	/// <summary>
	/// Converts a plain name to its ARRAY_ form and stores the result back into DataType, so INT
	/// becomes ARRAY_INT. A name with no ARRAY_ form, ARRAY_INT itself on a second call, is kept.
	/// </summary>
	public string GetArrayTypeNameAndArray()
	{
		string unsafeStr = DataType;
		// Settings that are not arrays return DataType and are not modified.
		if (!IsArray)
		{
			return DataType;
		}
		if (KnownTypes.Types.TryGetValue(DataType, out var test))
		{
			
			if (DataType.Equals("BOOL"))
			{
				unsafeStr = "ARRAY_BOOL";
			}
			else if (DataType.Equals("WORD"))
			{
				unsafeStr = "ARRAY_WORD";
			}
			else if (DataType.Equals("DWORD"))
			{
				unsafeStr = "ARRAY_DWORD";
			}
			else if (DataType.Equals("LWORD"))
			{
				unsafeStr = "ARRAY_LWORD";
			}
			else if (DataType.Equals("USINT"))
			{
				unsafeStr = "ARRAY_USINT";
			}
			else if (DataType.Equals("UINT"))
			{
				unsafeStr = "ARRAY_UINT";
			}
			else if (DataType.Equals("UDINT"))
			{
				unsafeStr = "ARRAY_UDINT";
			}
			else if (DataType.Equals("ULINT"))
			{
				unsafeStr = "ARRAY_ULINT";
			}
			else if (DataType.Equals("SINT"))
			{
				unsafeStr = "ARRAY_SINT";
			}
			else if (DataType.Equals("INT"))
			{
				unsafeStr = "ARRAY_INT";
			}
			else if (DataType.Equals("DINT"))
			{
				unsafeStr = "ARRAY_DINT";
			}
			else if (DataType.Equals("LINT"))
			{
				unsafeStr = "ARRAY_LINT";
			}
			else if (DataType.Equals("REAL"))
			{
				unsafeStr = "ARRAY_REAL";
			}
			else if (DataType.Equals("LREAL"))
			{
				unsafeStr = "ARRAY_LREAL";
			}
			else if (DataType.Equals("STRING"))
			{
				unsafeStr = "ARRAY_STRING";
			}
		}
		// A name that is unknown or not listed, BYTE for one, is stored back unchanged.
		DataType = unsafeStr;
		return unsafeStr;
	}

	/// <summary>
	/// Inverse of GetArrayTypeNameAndArray: ARRAY_INT becomes INT and is stored into DataType. The
	/// conversion only applies when KnownTypes.Types has an entry under the ARRAY_ name itself;
	/// otherwise DataType is kept.
	/// </summary>
	public string GetDataTypeByArray()
	{
		string unsafeStr = DataType;
		if (!IsArray)
		{
			return DataType;
		}
		if (KnownTypes.Types.TryGetValue(DataType, out var test))
		{
			
			if (DataType.Equals("ARRAY_BOOL"))
			{
				unsafeStr = "BOOL";
			}
			else if (DataType.Equals("ARRAY_WORD"))
			{
				unsafeStr = "WORD";
			}
			else if (DataType.Equals("ARRAY_DWORD"))
			{
				unsafeStr = "DWORD";
			}
			else if (DataType.Equals("ARRAY_LWORD"))
			{
				unsafeStr = "LWORD";
			}
			else if (DataType.Equals("ARRAY_USINT"))
			{
				unsafeStr = "USINT";
			}
			else if (DataType.Equals("ARRAY_UINT"))
			{
				unsafeStr = "UINT";
			}
			else if (DataType.Equals("ARRAY_UDINT"))
			{
				unsafeStr = "UDINT";
			}
			else if (DataType.Equals("ARRAY_ULINT"))
			{
				unsafeStr = "ULINT";
			}
			else if (DataType.Equals("ARRAY_SINT"))
			{
				unsafeStr = "SINT";
			}
			else if (DataType.Equals("ARRAY_INT"))
			{
				unsafeStr = "INT";
			}
			else if (DataType.Equals("ARRAY_DINT"))
			{
				unsafeStr = "DINT";
			}
			else if (DataType.Equals("ARRAY_LINT"))
			{
				unsafeStr = "LINT";
			}
			else if (DataType.Equals("ARRAY_REAL"))
			{
				unsafeStr = "REAL";
			}
			else if (DataType.Equals("ARRAY_LREAL"))
			{
				unsafeStr = "LREAL";
			}
			else if (DataType.Equals("ARRAY_STRING"))
			{
				unsafeStr = "STRING";
			}
		}
		DataType = unsafeStr;
		return unsafeStr;
	}
}
