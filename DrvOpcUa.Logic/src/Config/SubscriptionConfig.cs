/*
 * Holds one subscription's settings and its items, stored as attributes of a Subscription element
 * with one Item child per item, in list order. OpcDeviceConfig calls these methods for both of its
 * subscription lists.
 */
using System.Xml;

namespace Scada.Comm.Drivers.DrvOpcUa.Config
{
    /// <summary>
    /// A subscription and its items.
    /// </summary>
    public class SubscriptionConfig
    {
        public bool Active { get; set; } = true;
        public string DisplayName { get; set; } = "";
        /// <summary>
        /// In milliseconds.
        /// </summary>
        public int PublishingInterval { get; set; } = 1000;
        public int Id { get; set; }
        public List<ItemConfig> Items { get; } = [];

        public void LoadFromXml(XmlElement xmlElem)
        {
            ArgumentNullException.ThrowIfNull(xmlElem, nameof(xmlElem));
            // The fallbacks true and 1000 match the property initializers, so a subscription
            // loaded without these attributes keeps the defaults of a new object.
            Active = xmlElem.GetAttrAsBool("active", true);
            DisplayName = xmlElem.GetAttrAsString("displayName");
            PublishingInterval = xmlElem.GetAttrAsInt("publishingInterval", 1000);
            Id = xmlElem.GetAttrAsInt("id");
            // Cleared before reading, so reloading the same object does not append its items
            // twice.
            Items.Clear();

            foreach (XmlElement itemElem in xmlElem.SelectNodes("Item"))
            {
                ItemConfig itemConfig = new();
                itemConfig.LoadFromXml(itemElem);
                Items.Add(itemConfig);
            }
        }

        public void SaveToXml(XmlElement xmlElem)
        {
            ArgumentNullException.ThrowIfNull(xmlElem, nameof(xmlElem));
            xmlElem.SetAttribute("active", Active);
            xmlElem.SetAttribute("displayName", DisplayName);
            xmlElem.SetAttribute("publishingInterval", PublishingInterval);
            xmlElem.SetAttribute("id", Id);

            foreach (ItemConfig itemConfig in Items)
            {
                // The element is created from the owner document, filled, then appended, so the
                // Item children follow the order of Items.
                XmlElement itemElem = xmlElem.OwnerDocument.CreateElement("Item");
                itemConfig.SaveToXml(itemElem);
                xmlElem.AppendChild(itemElem);
            }
        }
    }
}
