using System.Xml;
using acp_idl.PlcAccess;
using Scada.Comm.Drivers.DrvAcp.Runtime;

namespace Scada.Comm.Drivers.DrvAcp.Common;

/// <summary>
/// One variable read into a tag. Struct members live in the inherited Fields list.
/// </summary>
public class ReadConfig : FieldList
{
	public string DisplayName { get; set; }
	
	public bool Active { get; set; }
	
	/// <summary>
	/// 变量名称
	/// </summary>
	public string VarName { get; set; }
	
	public string TagCode { get; set; }
	
	/// <summary>
	/// A key of KnownTypes.Types; an array's is the ARRAY_ name.
	/// </summary>
	public string DataType { get; set; }
	
	public bool IsStruct { get; set; }
	
	public VarQueryNodeType QueryNodeType { get; set; }
	
	public int NodeTypeIndex { get; set; }
	
	public int Id { get; set; }
	
	public int PathNodeId { get; set; }
	
	public string Explain { get; set; }
	
	public bool IsArray { get; set; }
	
	public int DataLen { get; set; }

	public void LoadFromXml(XmlElement xmlElem)
	{
		DisplayName = xmlElem.GetAttrAsString("displayName");
		Active = xmlElem.GetAttrAsBool("active", true);
		VarName = xmlElem.GetAttrAsString("varName");
		TagCode = xmlElem.GetAttrAsString("tagCode");
		DataType = xmlElem.GetAttrAsString("dataType");
		IsStruct = xmlElem.GetAttrAsBool("isStruct");
		// A read config names a variable, so without a node type it is a leaf.
		QueryNodeType = xmlElem.GetAttrAsEnum("queryNodeType", VarQueryNodeType.Leaf);
		NodeTypeIndex = xmlElem.GetAttrAsInt("nodeTypeIndex");
		Id = xmlElem.GetAttrAsInt("id");
		PathNodeId = xmlElem.GetAttrAsInt("pathNodeId");
		Explain = xmlElem.GetAttrAsString("explain");
		IsArray = xmlElem.GetAttrAsBool("isArray");
		DataLen = xmlElem.GetAttrAsInt("dataLen");
		LoadFieldsFromXml(xmlElem);
	}

	public void SaveToXml(XmlElement xmlElem)
	{
		xmlElem.SetAttribute("displayName", DisplayName);
		xmlElem.SetAttribute("active", Active);
		xmlElem.SetAttribute("varName", VarName);
		xmlElem.SetAttribute("tagCode", TagCode);
		xmlElem.SetAttribute("dataType", DataType);
		xmlElem.SetAttribute("isStruct", IsStruct);
		xmlElem.SetAttribute("queryNodeType", QueryNodeType);
		xmlElem.SetAttribute("nodeTypeIndex", NodeTypeIndex);
		xmlElem.SetAttribute("id", Id);
		xmlElem.SetAttribute("pathNodeId", PathNodeId);
		xmlElem.SetAttribute("explain", Explain);
		xmlElem.SetAttribute("isArray", IsArray);
		xmlElem.SetAttribute("dataLen", DataLen);
		SaveFieldsToXml(xmlElem);
	}

	/// <summary>
	/// Stores the ARRAY_ name of an array's element type into DataType, as WriteConfig does; a type
	/// without one, an ARRAY_ name included, is kept.
	/// </summary>
	public string GetArrayTypeNameAndArray()
	{
		if (!IsArray)
			return DataType;
		DataType = KnownTypes.Types.ContainsKey(DataType) && KnownTypes.Types.ContainsKey("ARRAY_" + DataType) ? "ARRAY_" + DataType : DataType;
		return DataType;
	}
}
