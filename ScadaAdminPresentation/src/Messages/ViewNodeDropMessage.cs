using ScadaAdminPresentation.Models;
using ScadaAdminPresentation.Models.Enums;

namespace ScadaAdminPresentation.Messages
{
    /// <summary>
    /// Describes a drop of DraggingNode onto, before or after DropNode, as chosen by Position.
    /// </summary>
    public class ViewNodeDropMessage
    {
        public ViewNodeDropMessage(ViewNode draggingNode, ViewNode dropNode, DragDropPosition position)
        {
            DraggingNode = draggingNode;
            DropNode = dropNode;
            Position = position;
        }

        public ViewNode DraggingNode { get; }
        public ViewNode DropNode { get; }
        public DragDropPosition Position { get; }
    }
}
