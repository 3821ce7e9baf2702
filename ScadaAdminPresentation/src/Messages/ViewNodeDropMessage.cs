using ScadaAdminPresentation.Models;
using ScadaAdminPresentation.Models.Enums;

namespace ScadaAdminPresentation.Messages
{
    /// <summary>
    /// Describes a drop of DragingNode onto, before or after DropedNode, as chosen by Position.
    /// </summary>
    public class ViewNodeDropMessage
    {
        public ViewNodeDropMessage(ViewNode dragingNode, ViewNode dropedNode, DragDropPosition position)
        {
            DragingNode = dragingNode;
            DropedNode = dropedNode;
            Position = position;
        }

        public ViewNode DragingNode { get; }
        public ViewNode DropedNode { get; }
        public DragDropPosition Position { get; }
    }
}
