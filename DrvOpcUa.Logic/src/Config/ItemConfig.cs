/*
 * Describes one node that a subscription reads and the device tag its value becomes, and copies
 * every saved property to and from the attributes of an Item element. SubscriptionConfig loads and
 * saves its Items list through these two methods. Tag is left out of both methods, so runtime data
 * such as an ItemConfigTag never reaches the file and stays null on the new items that
 * SubscriptionConfig creates when it loads.
 */
using System.Xml;
using Opc.Ua;

namespace Scada.Comm.Drivers.DrvOpcUa.Config
{
    /// <summary>
    /// A subscribed node and the device tag it becomes.
    /// </summary>
    public class ItemConfig
    {
        public bool Active { get; set; } = true;
        public string NodeID { get; set; } = "";
        public string DisplayName { get; set; } = "";
        public string TagCode { get; set; } = "";
        /// <summary>
        /// A key of KnownTypes.Types.
        /// </summary>
        public string DataTypeName { get; set; } = "";
        public bool IsArray { get; set; }
        /// <summary>
        /// The length an array value is truncated or padded to; 0 keeps its length.
        /// </summary>
        public int DataLen { get; set; }
        public string Explain { get; set; } = "";
        public int NodePath { get; set; }
        public int Id { get; set; }
        public bool IsNewItem { get; set; }
        public bool IsStruct { get; set; }
        public NodeClass Nodeclass { get; set; }
        /// <summary>
        /// Runtime data of the item, not saved.
        /// </summary>
        public object Tag { get; set; }

        public void LoadFromXml(XmlElement xmlElem)
        {
            ArgumentNullException.ThrowIfNull(xmlElem, nameof(xmlElem));
            // The property is always assigned from this call, which passes no fallback value, so
            // the initializer's true is not kept for a loaded item, unlike in SubscriptionConfig.
            Active = xmlElem.GetAttrAsBool("active");
            NodeID = xmlElem.GetAttrAsString("nodeID");
            DisplayName = xmlElem.GetAttrAsString("displayName");
            TagCode = xmlElem.GetAttrAsString("tagCode");
            // The property is stored under dataType and NodePath under nodepath; SaveToXml must
            // use the same names for a saved item to load back.
            DataTypeName = xmlElem.GetAttrAsString("dataType");
            IsArray = xmlElem.GetAttrAsBool("isArray");
            DataLen = xmlElem.GetAttrAsInt("dataLen");
            Explain = xmlElem.GetAttrAsString("explain");
            NodePath = xmlElem.GetAttrAsInt("nodepath");
            Id = xmlElem.GetAttrAsInt("id");
            // IsNewItem is saved with the item, so the flag survives a save and reload until code
            // clears it.
            IsNewItem = xmlElem.GetAttrAsBool("isNewItem");
            IsStruct = xmlElem.GetAttrAsBool("isStruct");
            Nodeclass = xmlElem.GetAttrAsEnum<NodeClass>("nodeClass");
        }

        /// <summary>
        /// Writes the same attributes that LoadFromXml reads, in the same order, leaving out Tag.
        /// </summary>
        public void SaveToXml(XmlElement xmlElem)
        {
            ArgumentNullException.ThrowIfNull(xmlElem, nameof(xmlElem));
            xmlElem.SetAttribute("active", Active);
            xmlElem.SetAttribute("nodeID", NodeID);
            xmlElem.SetAttribute("displayName", DisplayName);
            xmlElem.SetAttribute("tagCode", TagCode);
            xmlElem.SetAttribute("dataType", DataTypeName);
            xmlElem.SetAttribute("isArray", IsArray);
            xmlElem.SetAttribute("dataLen", DataLen);
            xmlElem.SetAttribute("explain", Explain);
            xmlElem.SetAttribute("nodepath", NodePath);
            xmlElem.SetAttribute("id", Id);
            xmlElem.SetAttribute("isNewItem", IsNewItem);
            xmlElem.SetAttribute("isStruct", IsStruct);
            xmlElem.SetAttribute("nodeClass", Nodeclass);
        }
    }

    /// <summary>
    /// Runtime data of an item: the index of its device tag.
    /// </summary>
    public class ItemConfigTag(int tagIndex)
    {
        /// <summary>
        /// The index is fixed at construction, so an item whose tag index changes needs a new
        /// ItemConfigTag in its Tag.
        /// </summary>
        public int TagIndex { get; } = tagIndex;
    }
}
