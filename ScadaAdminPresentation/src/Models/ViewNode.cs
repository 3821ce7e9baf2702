/*
 * Node of a view tree whose Children collection and Parent back-reference are kept in step by
 * AppendNode and RemoveNode. SortedChildren orders children by Type, then Order. It is
 * re-announced after each change to Children or to their order, so bindings to it refresh.
 * SetChildrenOrder places a dragged child relative to a drop node, then renumbers every child 0,
 * 1, 2… in sorted order.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using MoreLinq;
using Scada.CustomDataExt.Models;
using ScadaAdminPresentation.Models.Enums;
using SelroTor.ViewModels;
using System.Collections.ObjectModel;

namespace ScadaAdminPresentation.Models
{
    public partial class ViewNode : ViewModelBase
    {
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(DisplayName))]
        string _name;

        /// <summary>
        /// Each node gets a new Guid when constructed unless the value is later set.
        /// </summary>
        [ObservableProperty]
        Guid? _id = Guid.NewGuid();

        public string DisplayName => Name;



        [ObservableProperty]
        Guid? _parentId;

        [ObservableProperty]
        ViewMetaType _type;

        [ObservableProperty]
        int _order;

        [ObservableProperty]
        bool _isVisible = true;

        [ObservableProperty]
        bool _isExpand = true;

        public ObservableCollection<ViewNode> Children { get; } = new();


        /// <summary>
        /// Recomputed on every read; changes made straight to Children raise no notification for
        /// it.
        /// </summary>
        public IOrderedEnumerable<ViewNode> SortedChildren => Children.OrderBy(x => x.Type).ThenBy(x => x.Order);

        public ViewNode? Parent { get; private set; }

        public void AppendNode(ViewNode node)
        {
            Children.Add(node);
            node.Parent = this;

            OnPropertyChanged(nameof(SortedChildren));
        }
        public void RemoveNode(ViewNode node)
        {
            Children.Remove(node);
            node.Parent = null;

            OnPropertyChanged(nameof(SortedChildren));
        }


        public IEnumerable<ViewNode> SetChildrenOrder(ViewNode draggingNode, DragDropPosition position, ViewNode? dropNode = null)
        {
            switch (position)
            {
                case DragDropPosition.OnNode:
                    // int.MaxValue sorts the node last within its Type group until the renumbering
                    // below.
                    draggingNode.Order = int.MaxValue;
                    break;
                case DragDropPosition.BeforeNode:
                    int baseOrder = dropNode!.Order;
                    // Example: dropping before a node with Order 3 moves children at 3 or more to
                    // 103 and up, and the dragged node takes 3, so it sorts just ahead of the
                    // former 3.
                    Children.Where(x => x.Order >= baseOrder).ForEach(x => x.Order += 100);
                    draggingNode.Order = baseOrder;
                    break;
                case DragDropPosition.AfterNode:
                    baseOrder = dropNode!.Order;
                    // Mirror of BeforeNode: children at or below the base drop by 100, so the
                    // dragged node, taking the base value, sorts right after the drop node.
                    Children.Where(x => x.Order <= baseOrder).ForEach(x => x.Order -= 100);
                    draggingNode.Order = baseOrder;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(DragDropPosition), position, null);
            }
            // Renumbering runs across all types in sorted order, so Order values end up unique and
            // gapless, starting at 0.
            int index = 0;
            SortedChildren.ForEach(x => x.Order = index++);
            OnPropertyChanged(nameof(SortedChildren));
            return Children;
        }
    }
}
