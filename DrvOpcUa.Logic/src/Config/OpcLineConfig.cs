using System.Xml;
using Scada.Config;

namespace Scada.Comm.Drivers.DrvOpcUa.Config
{
    /// <summary>
    /// The configuration of a line: the connection to its OPC server.
    /// </summary>
    public class OpcLineConfig : XmlConfig
    {
        public OpcConnectionOptions ConnectionOptions { get; private set; } = new();

        protected override string RootElementName => "OpcLineConfig";

        public static string GetFileName(int commLineNum) => $"DrvOpcUa_Line{commLineNum:D3}.xml";

        protected override void LoadFromXml(XmlElement rootElem)
        {
            // A missing ConnectionOptions element leaves an empty server URL, no security and
            // anonymous login.
            ConnectionOptions = new OpcConnectionOptions();
            if (rootElem.SelectSingleNode("ConnectionOptions") is XmlElement optionsElem)
                ConnectionOptions.LoadFromXml(optionsElem);
        }

        protected override void SaveToXml(XmlElement rootElem)
        {
            ConnectionOptions.SaveToXml(AppendElem(rootElem, "ConnectionOptions"));
        }
    }
}
