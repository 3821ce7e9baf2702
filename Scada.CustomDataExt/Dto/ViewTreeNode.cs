namespace Scada.Web.Dto.View
{
    /// <summary>
    /// A node of the view tree with the views below it.
    /// </summary>
    public class ViewTreeNode
    {
        public Guid ViewId { get; set; }
        public string Title { get; set; }
        public List<ViewTreeNode> Children { get; set; }
    }
}
