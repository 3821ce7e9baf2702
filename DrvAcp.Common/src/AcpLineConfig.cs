/*
 * Reads and writes a line's XML file, which holds the connection options in a ConnectionOptions
 * element.
 */
using System.Xml;
using Scada.Config;

namespace Scada.Comm.Drivers.DrvAcp.Common;

/// <summary>
/// The configuration of a line: the connection to its device's PLC.
/// </summary>
public class AcpLineConfig : XmlConfig
{
	public ACPConnectionOptions ConnectionOptions { get; set; } = new();

	protected override string RootElementName => "AcpLineConfig";

	public static string GetFileName(int commLineNum) => $"DrvAcp_Line{commLineNum:D3}.xml";

	protected override void LoadFromXml(XmlElement rootElem)
	{
		// Without a ConnectionOptions element the options keep their defaults, such as the 3000
		// and 5000 ms timeouts.
		ConnectionOptions = new ACPConnectionOptions();
		if (rootElem["ConnectionOptions"] is XmlElement optionsElem)
			ConnectionOptions.LoadFromXml(optionsElem);
	}

	protected override void SaveToXml(XmlElement rootElem)
	{
		ConnectionOptions.SaveToXml(AppendElem(rootElem, "ConnectionOptions"));
	}
}
