namespace Scada.CustomDataExt.Models
{
    /// <summary>
    /// The kind of a node of the view tree; folders sort before views.
    /// </summary>
    public enum ViewMetaType
    {
        Folder,
        View
    }
}
