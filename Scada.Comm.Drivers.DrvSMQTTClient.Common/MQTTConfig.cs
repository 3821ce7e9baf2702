/*
 * Holds the MQTT driver's line and device settings and maps them to and from XML. The line file
 * has one ConnectionOptions element; the device file has SubConfigs and PubConfigs lists, each
 * item read and written by its own class. Loading starts from a fresh options object or cleared
 * lists, so a reload replaces what was there instead of adding to it.
 */
using System.Xml;
using Scada.Config;

namespace Scada.Comm.Drivers.DrvSMQTTClient.Common
{
    /// <summary>
    /// Broker connection settings of a communication line.
    /// </summary>
    public class MQTTConnectionOptions
    {
        public string IPAddress { get; set; } = "127.0.0.1";
        public ushort Port { get; set; } = 1883;
        public string UserName { get; set; } = "";
        public string Password { get; set; } = "";
        /// <summary>
        /// Whether the link to the broker is encrypted with TLS.
        /// </summary>
        public bool UseTls { get; set; }

        public void LoadFromXml(XmlElement xmlElem)
        {
            // Host and port fall back to their current values when the attribute is missing; user
            // name, password and TLS are read without a fallback.
            IPAddress = xmlElem.GetAttrAsString("ipAddress", IPAddress);
            Port = (ushort)xmlElem.GetAttrAsInt("port", Port);
            UserName = xmlElem.GetAttrAsString("userName");
            Password = xmlElem.GetAttrAsString("password");
            UseTls = xmlElem.GetAttrAsBool("useTls");
        }

        public void SaveToXml(XmlElement xmlElem)
        {
            xmlElem.SetAttribute("ipAddress", IPAddress);
            xmlElem.SetAttribute("port", Port);
            xmlElem.SetAttribute("userName", UserName);
            xmlElem.SetAttribute("password", Password);
            xmlElem.SetAttribute("useTls", UseTls);
        }
    }

    /// <summary>
    /// Configuration of an MQTT communication line.
    /// </summary>
    public class MQTTLineConfig : XmlConfig
    {
        public MQTTConnectionOptions ConnectionOptions { get; private set; } = new();

        public static string GetFileName(int commLineNum) => $"DrvMqtt_Line{commLineNum:D3}.xml";

        protected override void LoadFromXml(XmlElement rootElem)
        {
            ConnectionOptions = new MQTTConnectionOptions();
            if (rootElem["ConnectionOptions"] is XmlElement optionsElem)
                ConnectionOptions.LoadFromXml(optionsElem);
        }

        protected override void SaveToXml(XmlElement rootElem)
        {
            ConnectionOptions.SaveToXml(AppendElem(rootElem, "ConnectionOptions"));
        }
    }

    /// <summary>
    /// Configuration of an MQTT device: the topics it subscribes to and the commands it publishes.
    /// </summary>
    public class MQTTDeviceConfig : XmlConfig
    {
        public List<SubConfig> SubConfigs { get; } = [];
        public List<PubConfig> PubConfigs { get; } = [];

        /// <summary>
        /// Device 12 gives DrvMqtt_Dev012.xml.
        /// </summary>
        public static string GetFileName(int deviceNum) => $"DrvMqtt_Dev{deviceNum:D3}.xml";

        protected override void LoadFromXml(XmlElement rootElem)
        {
            // Cleared first; without this, loading twice would list each topic twice.
            SubConfigs.Clear();
            PubConfigs.Clear();

            // Only SubConfig elements directly inside a SubConfigs child of the root are read.
            foreach (XmlElement elem in rootElem.SelectNodes("SubConfigs/SubConfig"))
            {
                SubConfig subConfig = new();
                subConfig.LoadFromXml(elem);
                SubConfigs.Add(subConfig);
            }

            foreach (XmlElement elem in rootElem.SelectNodes("PubConfigs/PubConfig"))
            {
                PubConfig pubConfig = new();
                pubConfig.LoadFromXml(elem);
                PubConfigs.Add(pubConfig);
            }
        }

        protected override void SaveToXml(XmlElement rootElem)
        {
            // The list elements are written even when the lists are empty.
            XmlElement subConfigsElem = AppendElem(rootElem, "SubConfigs");
            foreach (SubConfig subConfig in SubConfigs)
                subConfig.SaveToXml(AppendElem(subConfigsElem, "SubConfig"));

            XmlElement pubConfigsElem = AppendElem(rootElem, "PubConfigs");
            foreach (PubConfig pubConfig in PubConfigs)
                pubConfig.SaveToXml(AppendElem(pubConfigsElem, "PubConfig"));
        }
    }
}
