/*
 * Holds the editor option that chooses what a new item's tag code is made from, stored as the
 * defaultTagCode attribute. LoadFromXml passes NodeID as the fallback, the same value a new object
 * starts with.
 */
using System.Xml;

namespace Scada.Comm.Drivers.DrvOpcUa.Config
{
    /// <summary>
    /// Options of the device configuration editor.
    /// </summary>
    public class EditingOptions
    {
        public DefaultTagCode DefaultTagCode { get; set; } = DefaultTagCode.NodeID;

        public void LoadFromXml(XmlElement xmlElem)
        {
            ArgumentNullException.ThrowIfNull(xmlElem, nameof(xmlElem));
            DefaultTagCode = xmlElem.GetAttrAsEnum("defaultTagCode", DefaultTagCode.NodeID);
        }

        public void SaveToXml(XmlElement xmlElem)
        {
            ArgumentNullException.ThrowIfNull(xmlElem, nameof(xmlElem));
            xmlElem.SetAttribute("defaultTagCode", DefaultTagCode);
        }
    }
}
