/*
 * Holds one command of a device configuration and copies it to and from the attributes of an XML
 * element. LoadFromXml and SaveToXml use the same attribute names, so a saved command reads back
 * into the same values. OpcDeviceConfig creates one command for each Command element under
 * Commands and calls these methods on it.
 */
using System.Xml;
using Opc.Ua;

namespace Scada.Comm.Drivers.DrvOpcUa.Config
{
    /// <summary>
    /// A command that writes a node, or calls a method of its parent node.
    /// </summary>
    public class CommandConfig
    {
        public string NodeID { get; set; } = "";
        public string ParentNodeID { get; set; } = "";
        public string DisplayName { get; set; } = "";
        public int CmdNum { get; set; }
        public string CmdCode { get; set; } = "";
        public bool IsMethod { get; set; }
        /// <summary>
        /// A key of KnownTypes.Types, the type of the written value.
        /// </summary>
        public string DataTypeName { get; set; } = "";
        public string Explain { get; set; } = "";
        public int NodePath { get; set; }
        public int Id { get; set; }
        public NodeClass Nodeclass { get; set; }

        public void LoadFromXml(XmlElement xmlElem)
        {
            // Rejects a null element before any property is set, so a failed call leaves the
            // command unchanged.
            ArgumentNullException.ThrowIfNull(xmlElem, nameof(xmlElem));
            NodeID = xmlElem.GetAttrAsString("nodeID");
            ParentNodeID = xmlElem.GetAttrAsString("parentNodeID");
            DisplayName = xmlElem.GetAttrAsString("displayName");
            CmdNum = xmlElem.GetAttrAsInt("cmdNum");
            CmdCode = xmlElem.GetAttrAsString("cmdCode");
            IsMethod = xmlElem.GetAttrAsBool("isMethod");
            // The property is stored under the attribute dataType, and NodePath below under
            // nodepath in lower case. Renaming an attribute here without renaming it in SaveToXml
            // breaks the round trip.
            DataTypeName = xmlElem.GetAttrAsString("dataType");
            Explain = xmlElem.GetAttrAsString("explain");
            NodePath = xmlElem.GetAttrAsInt("nodepath");
            Id = xmlElem.GetAttrAsInt("id");
            Nodeclass = xmlElem.GetAttrAsEnum<NodeClass>("nodeClass");
        }

        /// <summary>
        /// Writes every property that LoadFromXml reads, under the same names.
        /// </summary>
        public void SaveToXml(XmlElement xmlElem)
        {
            ArgumentNullException.ThrowIfNull(xmlElem, nameof(xmlElem));
            xmlElem.SetAttribute("nodeID", NodeID);
            xmlElem.SetAttribute("parentNodeID", ParentNodeID);
            xmlElem.SetAttribute("displayName", DisplayName);
            xmlElem.SetAttribute("cmdNum", CmdNum);
            xmlElem.SetAttribute("cmdCode", CmdCode);
            xmlElem.SetAttribute("isMethod", IsMethod);
            xmlElem.SetAttribute("dataType", DataTypeName);
            xmlElem.SetAttribute("explain", Explain);
            xmlElem.SetAttribute("nodepath", NodePath);
            xmlElem.SetAttribute("id", Id);
            // The node class is read back by GetAttrAsEnum in LoadFromXml, so both methods must
            // keep the same attribute name.
            xmlElem.SetAttribute("nodeClass", Nodeclass);
        }
    }
}
