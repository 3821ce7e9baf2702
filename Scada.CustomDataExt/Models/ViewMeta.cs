namespace Scada.CustomDataExt.Models
{
    /// <summary>
    /// A view of the project's view tree; FileName is its document, relative to the views directory.
    /// A view without ParentId sits at the top of the tree.
    /// </summary>
    public class ViewMeta
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid? ParentId { get; set; }
        public string FileName { get; set; }
    }
}
