using System.Xml;

namespace Scada.Comm.Drivers.DrvAcp.Runtime;

/// <summary>
/// A member of a structure variable.
/// </summary>
public class Field
{
	public string VarName { get; set; }
	
	/// <summary>
	/// A key of KnownTypes.Types.
	/// </summary>
	public string DataType { get; set; }
	
	public string DisplayName { get; set; }
}

/// <summary>
/// The members of a structure variable, kept in a fields element.
/// </summary>
public class FieldList
{
	public List<Field> Fields { get; set; } = new();

	protected void LoadFieldsFromXml(XmlElement xmlElem)
	{
		Fields = new List<Field>();
		foreach (XmlElement elem in xmlElem.SelectNodes("fields/field"))
		{
			Fields.Add(new Field
			{
				VarName = elem.GetAttrAsString("varName"),
				DataType = elem.GetAttrAsString("dataType"),
				DisplayName = elem.GetAttrAsString("displayName")
			});
		}
	}

	protected void SaveFieldsToXml(XmlElement xmlElem)
	{
		XmlElement fieldsElem = xmlElem.OwnerDocument.CreateElement("fields");
		xmlElem.AppendChild(fieldsElem);
		foreach (Field field in Fields)
		{
			XmlElement elem = xmlElem.OwnerDocument.CreateElement("field");
			elem.SetAttribute("varName", field.VarName);
			elem.SetAttribute("dataType", field.DataType);
			elem.SetAttribute("displayName", field.DisplayName);
			fieldsElem.AppendChild(elem);
		}
	}
}
