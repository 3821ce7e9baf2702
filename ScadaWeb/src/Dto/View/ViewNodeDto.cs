namespace Scada.Web.Dto.View
{
    /// <summary>
    /// A node of the view tree; a node without ParentId is at the top.
    /// </summary>
    public class ViewNodeDto
    {
        public Guid ViewId { get; set; }
        public string Title { get; set; }
        public Guid? ParentId { get; set; }
    }
}
