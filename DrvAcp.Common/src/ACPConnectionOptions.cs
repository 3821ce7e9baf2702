/*
 * Holds the address, port, connection type and timeouts of one PLC connection, and reads and
 * writes them as attributes of one XML element; LoadFromXml and SaveToXml use the same attribute
 * names, so a saved element loads back to the same values.
 */
using System.Xml;
using static sinsegye.acpsharp.acp.native.ACPNativeMethods;

namespace Scada.Comm.Drivers.DrvAcp.Common;

/// <summary>
/// The connection to a device's PLC.
/// </summary>
public class ACPConnectionOptions
{
	public string DeviceId { get; set; }
	
	public string IPAddress { get; set; }
	
	public string Version { get; set; }
	
	/// <summary>
	/// The PLC's port, which its symbol service answers on.
	/// </summary>
	public ushort Port { get; set; }
	
	public ConnectionType ConnectionType { get; set; }
	
	/// <summary>
	/// Send and receive timeouts in milliseconds; the defaults stay when the element lacks the
	/// attribute, and AcpClientHelper passes both to each call as 16-bit values.
	/// </summary>
	public int SendTimeoutMS { get; set; } = 3000;
	
	public int RecTimeoutMS { get; set; } = 5000;
	
	public bool IsReconnection { get; set; }

	public void LoadFromXml(XmlElement xmlElem)
	{
		DeviceId = xmlElem.GetAttrAsString("deviceId");
		IPAddress = xmlElem.GetAttrAsString("ipAddress");
		Version = xmlElem.GetAttrAsString("version");
		// The attribute is read as an int and cast to the 16-bit port.
		Port = (ushort)xmlElem.GetAttrAsInt("port");
		ConnectionType = xmlElem.GetAttrAsEnum<ConnectionType>("connectionType");
		SendTimeoutMS = xmlElem.GetAttrAsInt("sendTimeoutMS", SendTimeoutMS);
		RecTimeoutMS = xmlElem.GetAttrAsInt("recTimeoutMS", RecTimeoutMS);
		IsReconnection = xmlElem.GetAttrAsBool("isReConnction");
	}

	public void SaveToXml(XmlElement xmlElem)
	{
		xmlElem.SetAttribute("deviceId", DeviceId);
		xmlElem.SetAttribute("ipAddress", IPAddress);
		xmlElem.SetAttribute("version", Version);
		xmlElem.SetAttribute("port", Port);
		xmlElem.SetAttribute("connectionType", ConnectionType);
		xmlElem.SetAttribute("sendTimeoutMS", SendTimeoutMS);
		xmlElem.SetAttribute("recTimeoutMS", RecTimeoutMS);
		xmlElem.SetAttribute("isReConnction", IsReconnection);
	}
}
