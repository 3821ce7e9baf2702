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
		// 读取结构体变量
		XmlElement fieldsElem = xmlElem["fields"];
		if (fieldsElem != null)
		{
			// A missing fields element is allowed and leaves Fields unchanged. Each field found at
			// any depth below it is appended, so entries already in Fields are kept.
			foreach (XmlElement elem in fieldsElem.GetElementsByTagName("field"))
			{
				Field field = new Field
				{
					VarName = elem.GetAttrAsString("varName"),//变量名称
					DataType = elem.GetAttrAsString("dataType"),//数据类型
					DisplayName = elem.GetAttrAsString("displayName")//显示名
				};
				Fields.Add(field);
			}
		}
	}

	protected void SaveFieldsToXml(XmlElement xmlElem)
	{
	    XmlDocument xmlDoc = xmlElem.OwnerDocument;
		
	    // The fields element is written even when Fields is empty; loading such an element adds
	    // nothing.
	    XmlElement fieldsElem = xmlDoc.CreateElement("fields");
	    xmlElem.AppendChild(fieldsElem);
	    foreach (Field field in Fields)
	    {
		    XmlElement element = xmlDoc.CreateElement("field");
		    element.SetAttribute("varName", field.VarName);
		    element.SetAttribute("dataType", field.DataType);
		    element.SetAttribute("displayName", field.DisplayName);
		    fieldsElem.AppendChild(element);
	    }
	}
}
