/*
 * Maps the settings of subscribed and published topics to and from XML elements. TopicConfig
 * handles the attributes both kinds share, plus an optional StructTemplate child element.
 * SubConfig and PubConfig override both methods, call the base first and then read or write their
 * own tag or command attributes. Every attribute SaveToXml writes is read back by LoadFromXml
 * under the same name, so a saved topic loads with the same values.
 */
using System.Xml;

namespace Scada.Comm.Drivers.DrvSMQTTClient.Common
{
    /// <summary>
    /// Settings shared by a subscribed and a published topic.
    /// </summary>
    public abstract class TopicConfig
    {
        public bool Active { get; set; } = true;
        public string Topic { get; set; } = "";
        /// <summary>
        /// A name from <see cref="KnownTypes"/>.
        /// </summary>
        public string DataType { get; set; } = "";
        public string DisplayName { get; set; } = "";
        public string StructTemplateName { get; set; } = "";
        /// <summary>
        /// JSON schema that json values are checked against.
        /// </summary>
        public string StructTemplate { get; set; } = "";

        public virtual void LoadFromXml(XmlElement xmlElem)
        {
            // The fallback passed here is true, the same as the property initializer, so a topic
            // stays active unless the XML switches it off.
            Active = xmlElem.GetAttrAsBool("active", true);
            Topic = xmlElem.GetAttrAsString("topic");
            DataType = xmlElem.GetAttrAsString("dataType");
            DisplayName = xmlElem.GetAttrAsString("displayName");
            StructTemplateName = xmlElem.GetAttrAsString("structTemplateName");
            // The schema lives in a child element's text rather than an attribute; a missing
            // element yields an empty string, not null.
            StructTemplate = xmlElem["StructTemplate"]?.InnerText ?? "";
        }

        public virtual void SaveToXml(XmlElement xmlElem)
        {
            xmlElem.SetAttribute("active", Active);
            xmlElem.SetAttribute("topic", Topic);
            xmlElem.SetAttribute("dataType", DataType);
            xmlElem.SetAttribute("displayName", DisplayName);
            xmlElem.SetAttribute("structTemplateName", StructTemplateName);
            // The child is written only for a non-empty schema; LoadFromXml turns its absence back
            // into "", so the empty value still round-trips.
            if (!string.IsNullOrEmpty(StructTemplate))
                xmlElem.AppendChild(xmlElem.OwnerDocument.CreateElement("StructTemplate")).InnerText = StructTemplate;
        }
    }

    /// <summary>
    /// A subscribed topic whose messages become the value of one device tag.
    /// </summary>
    public class SubConfig : TopicConfig
    {
        public string TagCode { get; set; } = "";

        public override void LoadFromXml(XmlElement xmlElem)
        {
            // Shared attributes are read first; the tag code then names the device tag that this
            // topic's messages feed.
            base.LoadFromXml(xmlElem);
            TagCode = xmlElem.GetAttrAsString("tagCode");
        }

        public override void SaveToXml(XmlElement xmlElem)
        {
            base.SaveToXml(xmlElem);
            xmlElem.SetAttribute("tagCode", TagCode);
        }
    }

    /// <summary>
    /// A command whose value is published to a topic.
    /// </summary>
    public class PubConfig : TopicConfig
    {
        public int CmdNum { get; set; }
        public string CmdCode { get; set; } = "";

        public override void LoadFromXml(XmlElement xmlElem)
        {
            // Shared attributes come first, then the command number and code this published topic
            // answers to.
            base.LoadFromXml(xmlElem);
            CmdNum = xmlElem.GetAttrAsInt("cmdNum");
            CmdCode = xmlElem.GetAttrAsString("cmdCode");
        }

        public override void SaveToXml(XmlElement xmlElem)
        {
            base.SaveToXml(xmlElem);
            xmlElem.SetAttribute("cmdNum", CmdNum);
            xmlElem.SetAttribute("cmdCode", CmdCode);
        }
    }
}
