/*
 * A subscription is stored as one element, with its settings as attributes and its variables as
 * ReadConfig child elements in the format that AcpDeviceConfig's helpers read and write.
 */
using System.Xml;

namespace Scada.Comm.Drivers.DrvAcp.Common;

/// <summary>
/// A group of variables read together.
/// </summary>
public class AcpSubscriptionConfig
{
	public int Id { get; set; }
	
	public bool Active { get; set; }
	
	public string DisplayName { get; set; }
	
	public int PublishingInterval { get; set; }
	
	public List<ReadConfig> Items { get; set; } = new();

	public void LoadFromXml(XmlElement xmlElem)
	{
		Id = xmlElem.GetAttrAsInt("id");
		// A subscription without an active attribute loads as active.
		Active = xmlElem.GetAttrAsBool("active", true);
		DisplayName = xmlElem.GetAttrAsString("displayName");
		PublishingInterval = xmlElem.GetAttrAsInt("publishingInterval");
		Items = AcpDeviceConfig.LoadReadConfigs(xmlElem);
	}

	public void SaveToXml(XmlElement xmlElem)
	{
		xmlElem.SetAttribute("id", Id);
		xmlElem.SetAttribute("active", Active);
		xmlElem.SetAttribute("displayName", DisplayName);
		xmlElem.SetAttribute("publishingInterval", PublishingInterval);
		// The variables are written after the attributes, as children of the same element.
		AcpDeviceConfig.SaveReadConfigs(xmlElem, Items);
	}
}
