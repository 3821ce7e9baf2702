namespace Scada.Comm.Drivers.DrvOpcUa.View.Models;

/// <summary>
/// View model for the item configuration.
/// </summary>
public partial class ItemConfigVm : ObservableObject
{
    /// <summary>
    /// Populates an instance properties from the XML element.
    /// </summary>
    /// <param name="xmlElem">The XML element with the configuration settings.</param>
    public void LoadFromXml(XmlElement xmlElem)
    {
        // Attribute names here pair with those written in SaveToXml; renaming one side stops saved
        // settings from loading back.
        ArgumentNullException.ThrowIfNull(xmlElem, nameof(xmlElem));

        Active = xmlElem.GetAttrAsBool("active");
        NodeID = xmlElem.GetAttrAsString("nodeID");
        DisplayName = xmlElem.GetAttrAsString("displayName");
        TagCode = xmlElem.GetAttrAsString("tagCode");
        DataTypeName = xmlElem.GetAttrAsString("dataType");
        IsArray = xmlElem.GetAttrAsBool("isArray");
        DataLen = xmlElem.GetAttrAsInt("dataLen");
        Explain = xmlElem.GetAttrAsString("explain");
        NodePath = xmlElem.GetAttrAsInt("nodepath");
        Id = xmlElem.GetAttrAsInt("id");
        IsNewItem = xmlElem.GetAttrAsBool("isNewItem");
        IsStruct = Scada.ScadaUtils.GetAttrAsBool(xmlElem, "isStruct");
    }

    /// <summary>
    /// Writes the item configuration to the specified XML element.
    /// </summary>
    /// <param name="xmlElem">The XML element.</param>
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
    }

    /// <summary>
    /// Gets the item data type as the method parameter.
    /// </summary>
    public PayloadType ReadPayloadType()
    {
        // Names missing from KnownTypes.Types fall through to Unknown at the end rather than raising
        // an error.
        if (KnownTypes.Types.TryGetValue(DataTypeName, out Type type))
        {
            PayloadType payloadType = type.GetPayloadType();

            // JSON is returned unchanged, so the IsArray setting never adds the Array flag to
            // it.
            if (payloadType == PayloadType.JSON)
                return PayloadType.JSON;

            // The stored IsArray setting decides the Array flag and overrides whatever
            // GetPayloadType reported for the type.
            if (IsArray)
                payloadType |= PayloadType.ARRAY;
            else
                payloadType &= ~PayloadType.ARRAY;

            return payloadType;
        }

        return PayloadType.Unknown;
    }

    [ObservableProperty]
    private bool _Active;
    [ObservableProperty]
    private string _NodeID;
    [ObservableProperty]
    private string _DisplayName;
    [ObservableProperty]
    private string _TagCode;
    [ObservableProperty]
    private string _DataTypeName;
    [ObservableProperty]
    private bool _IsArray;
    [ObservableProperty]
    private int _DataLen;
    /// <summary>
    /// DataLength, Tag, TxtTagNum and Nodeclass are not read or written by the XML methods, so
    /// their values are kept only in memory.
    /// </summary>
    [ObservableProperty]
    private int _DataLength;
    [ObservableProperty]
    private object _Tag;
    [ObservableProperty]
    private string _Explain;
    [ObservableProperty]
    private int _NodePath;
    [ObservableProperty]
    private int _Id;
    [ObservableProperty]
    private int _TxtTagNum;
    [ObservableProperty]
    private NodeClass _Nodeclass;
    [ObservableProperty]
    private bool _IsNewItem;
    [ObservableProperty]
    private bool _IsStruct;
}
