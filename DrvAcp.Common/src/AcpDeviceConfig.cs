/*
 * Reads and writes a device's XML file, which has a Subscriptions section of Subscription
 * elements, a ReadConfigs section and a WriteConfigs section. The two static helpers read and
 * write the ReadConfig children of any element, so the top-level section and each subscription
 * share one format.
 */
using System.Xml;
using Scada.Config;

namespace Scada.Comm.Drivers.DrvAcp.Common;

/// <summary>
/// The configuration of a device: its subscriptions, the variables read into tags and the write
/// commands.
/// </summary>
public class AcpDeviceConfig : XmlConfig
{
	public List<AcpSubscriptionConfig> acpSubscriptionConfigs { get; set; } = new();
	
	public List<ReadConfig> ReadConfigs { get; set; } = new();
	
	public List<WriteConfig> WriteConfig { get; set; } = new();

	protected override string RootElementName => "AcpDeviceConfig";

	/// <summary>
	/// Device 7 gives DrvAcp_007.xml; D3 pads to at least three digits, so 1234 gives
	/// DrvAcp_1234.xml.
	/// </summary>
	public static string GetFileName(int deviceNum) => $"DrvAcp_{deviceNum:D3}.xml";

	protected override void LoadFromXml(XmlElement rootElem)
	{
		// Each list is replaced, not appended to, so loading again does not duplicate entries.
		acpSubscriptionConfigs = new List<AcpSubscriptionConfig>();
		foreach (XmlElement elem in rootElem.SelectNodes("Subscriptions/Subscription"))
		{
			AcpSubscriptionConfig subscriptionConfig = new();
			subscriptionConfig.LoadFromXml(elem);
			acpSubscriptionConfigs.Add(subscriptionConfig);
		}

		// A file without a ReadConfigs element loads an empty list.
		ReadConfigs = rootElem["ReadConfigs"] is XmlElement readsElem ? LoadReadConfigs(readsElem) : new List<ReadConfig>();
		WriteConfig = new List<WriteConfig>();
		foreach (XmlElement elem in rootElem.SelectNodes("WriteConfigs/WriteConfig"))
		{
			WriteConfig writeConfig = new();
			writeConfig.LoadFromXml(elem);
			WriteConfig.Add(writeConfig);
		}
	}

	protected override void SaveToXml(XmlElement rootElem)
	{
		XmlElement subscriptionsElem = AppendElem(rootElem, "Subscriptions");
		foreach (AcpSubscriptionConfig subscriptionConfig in acpSubscriptionConfigs)
			subscriptionConfig.SaveToXml(AppendElem(subscriptionsElem, "Subscription"));

		// The ReadConfigs element is written even when the list is empty.
		SaveReadConfigs(AppendElem(rootElem, "ReadConfigs"), ReadConfigs);
		XmlElement writesElem = AppendElem(rootElem, "WriteConfigs");
		foreach (WriteConfig writeConfig in WriteConfig)
			writeConfig.SaveToXml(AppendElem(writesElem, "WriteConfig"));
	}

	internal static List<ReadConfig> LoadReadConfigs(XmlElement parentElem)
	{
		List<ReadConfig> readConfigs = new();
		// A plain name in SelectNodes matches only direct children of parentElem.
		foreach (XmlElement elem in parentElem.SelectNodes("ReadConfig"))
		{
			ReadConfig readConfig = new();
			readConfig.LoadFromXml(elem);
			readConfigs.Add(readConfig);
		}
		return readConfigs;
	}

	internal static void SaveReadConfigs(XmlElement parentElem, List<ReadConfig> readConfigs)
	{
		foreach (ReadConfig readConfig in readConfigs)
			readConfig.SaveToXml(AppendElem(parentElem, "ReadConfig"));
	}
}
