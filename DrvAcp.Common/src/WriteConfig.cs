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
		string typeName = DataType;
		// Settings that are not arrays return DataType and are not modified.
		if (!IsArray)
		{
			return DataType;
		}
		if (KnownTypes.Types.TryGetValue(DataType, out _))
		{
			
			if (DataType.Equals("BOOL"))
			{
				typeName = "ARRAY_BOOL";
			}
			else if (DataType.Equals("WORD"))
			{
				typeName = "ARRAY_WORD";
			}
			else if (DataType.Equals("DWORD"))
			{
				typeName = "ARRAY_DWORD";
			}
			else if (DataType.Equals("LWORD"))
			{
				typeName = "ARRAY_LWORD";
			}
			else if (DataType.Equals("USINT"))
			{
				typeName = "ARRAY_USINT";
			}
			else if (DataType.Equals("UINT"))
			{
				typeName = "ARRAY_UINT";
			}
			else if (DataType.Equals("UDINT"))
			{
				typeName = "ARRAY_UDINT";
			}
			else if (DataType.Equals("ULINT"))
			{
				typeName = "ARRAY_ULINT";
			}
			else if (DataType.Equals("SINT"))
			{
				typeName = "ARRAY_SINT";
			}
			else if (DataType.Equals("INT"))
			{
				typeName = "ARRAY_INT";
			}
			else if (DataType.Equals("DINT"))
			{
				typeName = "ARRAY_DINT";
			}
			else if (DataType.Equals("LINT"))
			{
				typeName = "ARRAY_LINT";
			}
			else if (DataType.Equals("REAL"))
			{
				typeName = "ARRAY_REAL";
			}
			else if (DataType.Equals("LREAL"))
			{
				typeName = "ARRAY_LREAL";
			}
			else if (DataType.Equals("STRING"))
			{
				typeName = "ARRAY_STRING";
			}
		}
		// A name that is unknown or not listed, BYTE for one, is stored back unchanged.
		DataType = typeName;
		return typeName;
	}

	/// <summary>
	/// Inverse of GetArrayTypeNameAndArray: ARRAY_INT becomes INT and is stored into DataType. The
	/// conversion only applies when KnownTypes.Types has an entry under the ARRAY_ name itself;
	/// otherwise DataType is kept.
	/// </summary>
	public string GetDataTypeByArray()
	{
		string typeName = DataType;
		if (!IsArray)
		{
			return DataType;
		}
		if (KnownTypes.Types.TryGetValue(DataType, out _))
		{
			
			if (DataType.Equals("ARRAY_BOOL"))
			{
				typeName = "BOOL";
			}
			else if (DataType.Equals("ARRAY_WORD"))
			{
				typeName = "WORD";
			}
			else if (DataType.Equals("ARRAY_DWORD"))
			{
				typeName = "DWORD";
			}
			else if (DataType.Equals("ARRAY_LWORD"))
			{
				typeName = "LWORD";
			}
			else if (DataType.Equals("ARRAY_USINT"))
			{
				typeName = "USINT";
			}
			else if (DataType.Equals("ARRAY_UINT"))
			{
				typeName = "UINT";
			}
			else if (DataType.Equals("ARRAY_UDINT"))
			{
				typeName = "UDINT";
			}
			else if (DataType.Equals("ARRAY_ULINT"))
			{
				typeName = "ULINT";
			}
			else if (DataType.Equals("ARRAY_SINT"))
			{
				typeName = "SINT";
			}
			else if (DataType.Equals("ARRAY_INT"))
			{
				typeName = "INT";
			}
			else if (DataType.Equals("ARRAY_DINT"))
			{
				typeName = "DINT";
			}
			else if (DataType.Equals("ARRAY_LINT"))
			{
				typeName = "LINT";
			}
			else if (DataType.Equals("ARRAY_REAL"))
			{
				typeName = "REAL";
			}
			else if (DataType.Equals("ARRAY_LREAL"))
			{
				typeName = "LREAL";
			}
			else if (DataType.Equals("ARRAY_STRING"))
			{
				typeName = "STRING";
			}
		}
		DataType = typeName;
		return typeName;
	}
}
