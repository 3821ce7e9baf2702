/*
 * An observable view model for one command entry, persisted as attributes of an XML element.
 * LoadFromXml fills the properties, and SaveToXml writes them back under the same attribute names.
 * Both must follow the same naming for a round trip to work. ReadPayloadType maps DataTypeName to
 * a payload type through the KnownTypes table. Properties are generated from the underscore fields
 * by the toolkit's ObservableProperty attribute. TxtTagNum and Nodeclass are not read or written
 * here, so they only live in memory.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Opc.Ua;
using Scada;
using Scada.Transport;
using System.Xml;

namespace Scada.Comm.Drivers.DrvOpcUa.View.Models
{
    public partial class CommandConfigVm : ObservableObject
    {
        public void LoadFromXml(XmlElement xmlElem)
        {
            ArgumentNullException.ThrowIfNull(xmlElem, nameof(xmlElem));
            // Missing attributes fall back to the given defaults: empty strings, zero for the
            // numbers and false for isMethod, so a bare element loads without error.
            NodeID = ScadaUtils.GetAttrAsString(xmlElem, "nodeID", "");
            ParentNodeID = ScadaUtils.GetAttrAsString(xmlElem, "parentNodeID", "");
            DisplayName = ScadaUtils.GetAttrAsString(xmlElem, "displayName", "");
            CmdNum = ScadaUtils.GetAttrAsInt(xmlElem, "cmdNum", 0);
            CmdCode = ScadaUtils.GetAttrAsString(xmlElem, "cmdCode", "");
            IsMethod = ScadaUtils.GetAttrAsBool(xmlElem, "isMethod", false);
            DataTypeName = ScadaUtils.GetAttrAsString(xmlElem, "dataType", "");
            Explain = ScadaUtils.GetAttrAsString(xmlElem, "explain", "");
            NodePath = ScadaUtils.GetAttrAsInt(xmlElem, "nodepath", 0);
            Id = ScadaUtils.GetAttrAsInt(xmlElem, "id", 0);
        }
        public void SaveToXml(XmlElement xmlElem)
        {
            ArgumentNullException.ThrowIfNull(xmlElem, nameof(xmlElem));
            xmlElem.SetAttribute("nodeID", NodeID);
            xmlElem.SetAttribute("parentNodeID", ParentNodeID);
            xmlElem.SetAttribute("displayName", DisplayName);
            ScadaUtils.SetAttribute(xmlElem, "cmdNum", CmdNum);
            xmlElem.SetAttribute("cmdCode", CmdCode);
            ScadaUtils.SetAttribute(xmlElem, "isMethod", IsMethod);
            xmlElem.SetAttribute("explain", Explain);
            ScadaUtils.SetAttribute(xmlElem, "nodepath", NodePath);
            ScadaUtils.SetAttribute(xmlElem, "id", Id);
            // When IsMethod is true the dataType attribute is not written, so a later LoadFromXml
            // of that element leaves DataTypeName as "".
            if (!IsMethod)
            {
                xmlElem.SetAttribute("dataType", DataTypeName);
            }
        }
        public PayloadType ReadPayloadType()
        {
            // Any name not found in KnownTypes.Types gives PayloadType.Unknown.
            if (KnownTypes.Types.TryGetValue(DataTypeName, out var type))
            {
                var payloadType = type.GetPayloadType();
                // JSON is returned as it is, without the Array flag being cleared.
                if (payloadType == PayloadType.JSON)
                {
                    return PayloadType.JSON;
                }
                else
                {
                    // This keeps only the element kind; for example, a type whose payload type
                    // carries the ARRAY flag is reported without that flag.
                    return payloadType & ~PayloadType.ARRAY;
                }
            }
            return PayloadType.Unknown;
        }

        [ObservableProperty] private string _NodeID;
        [ObservableProperty] private string _ParentNodeID;
        [ObservableProperty] private string _DisplayName;
        [ObservableProperty] private int _CmdNum;
        [ObservableProperty] private string _CmdCode;
        [ObservableProperty] private bool _IsMethod;
        [ObservableProperty] private string _DataTypeName;
        [ObservableProperty] private string _Explain;
        [ObservableProperty] private int _NodePath;
        [ObservableProperty] private int _Id;
        /// <summary>
        /// TxtTagNum and Nodeclass are absent from both XML methods.
        /// </summary>
        [ObservableProperty] private int _TxtTagNum;
        [ObservableProperty] private NodeClass _Nodeclass;
    }
}
