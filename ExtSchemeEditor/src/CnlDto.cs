namespace Scada.Admin.Extensions.ExtSchemeEditor
{
    /// <summary>
    /// A channel as the editor page lists it; ChannelType and DataType are keys of the type mappings
    /// posted beside the list.
    /// </summary>
    public class CnlDto
    {
        public int CnlNum { get; set; }
        public string Name { get; set; }
        public int ChannelType { get; set; }
        public int? DataType { get; set; }
    }
}
