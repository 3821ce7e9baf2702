using System.Collections.ObjectModel;
using System.Windows.Media;

namespace Scada.Comm.Drivers.DrvOpcUa.View.Models;

public partial class TreeNodeModel : ObservableObject
{
    /// <summary>
    /// One node of the checkable server or device tree; it raises its own events so the view model
    /// can react without walking the tree.
    /// </summary>
    public event EventHandler<NodeEventArgs>? NodeExpanded;
    public event EventHandler<NodeEventArgs>? NodeSelected;
    public event EventHandler<NodeEventArgs>? NodeChecked;

    public TreeNodeModel(int id = -1)
    {
        Id = id;
    }

    /// <summary>
    /// Copies the display and server data of treeNode into a node under parentNode. Children are not
    /// copied.
    /// </summary>
    public TreeNodeModel(int id, NodeType nodeType, TreeNodeModel treeNode, TreeNodeModel parentNode)
    {
        Id = id;
        Name = treeNode.Name;
        IconPath = treeNode.IconPath;
        IsSelect = treeNode.IsSelect;
        Parent = parentNode;
        NodeTag = treeNode.NodeTag;
        NodeType = nodeType;
        Nodeclass = treeNode.Nodeclass;
        BackgroundColor = new SolidColorBrush(Colors.Transparent);
        SetNodePath(parentNode);
    }

    public bool? IsChecked
    {
        get => _IsChecked;
        set
        {
            // Assigning the same value does nothing, so no events fire and the recursion stops.
            if (_IsChecked != value)
            {
                _IsChecked = value;
                OnPropertyChanged("IsChecked");

                // Null means partly checked. It is set only by the parent update, so it is not
                // pushed down to the children.
                if (_IsChecked != null)
                {
                    foreach (var child in ChildrenNodes)
                    {
                        // The flag tells the child's parent update to skip once.
                        child.IsParentCheckUp = true;
                        child.IsChecked = value;
                        child.IsParentCheckUp = false;
                    }

                    // Runs after all children are set, so the parent sees their final state.
                    UpdateParentCheckedStatus();
                }

                OnNodeChecked(new NodeEventArgs(this));
            }
        }
    }

    public bool IsExpanded
    {
        get => _IsExpanded;
        set
        {
            if (_IsExpanded != value)
            {
                _IsExpanded = value;
                OnPropertyChanged("IsExpanded");
                OnNodeExpanded(new NodeEventArgs(this));
            }
        }
    }

    public bool IsSelect
    {
        get => _IsSelect;
        set
        {
            if (_IsSelect != value)
            {
                _IsSelect = value;
                OnPropertyChanged("IsSelect");
                // The event fires only when a node becomes selected, not when it is deselected.
                if (_IsSelect)
                    OnNodeSelected(new NodeEventArgs(this));
            }
        }
    }

    public TreeNodeModel Parent { get; set; }
    public object Tag { get; set; }
    internal ServerNodeTag NodeTag { get; set; }
    public NodeType NodeType { get; set; }
    public NodeClass Nodeclass { get; set; }

    /// <summary>
    /// True only while a parent is pushing its check state down to this node.
    /// </summary>
    public bool IsParentCheckUp { get; set; }

    /// <summary>
    /// Recomputes each ancestor's check state up to the root. It returns at once, and clears the
    /// flag, when the change came from a parent.
    /// </summary>
    private void UpdateParentCheckedStatus()
    {
        if (IsParentCheckUp)
        {
            IsParentCheckUp = false;
            return;
        }

        if (Parent != null)
        {
            var anyChildChecked = Parent.ChildrenNodes.Any(child => child.IsChecked == true || child.IsChecked == null);
            Parent.IsChecked = anyChildChecked ? null : false;

            // Setting Parent.IsChecked to null does not climb the tree, so the walk continues up
            // explicitly.
            Parent.UpdateParentCheckedStatus();
        }
    }

    /// <summary>
    /// Clones the checked nodes of this subtree as nodes of the given type: a checked node with its
    /// checked descendants below it, the checked descendants of an unchecked node as new roots.
    /// </summary>
    public ObservableCollection<TreeNodeModel> CloneAllCheckNodes(NodeType nodeType, TreeNodeModel ParentNode = null)
    {
        var cloneNodes = new ObservableCollection<TreeNodeModel>();
        // Skips the placeholders of unbrowsed children.
        if (Name.Equals("NULL")) return cloneNodes;
        TreeNodeModel CloneRootNode = null;
        if (IsChecked == true)
        {
            CloneRootNode = CreateClone(false);
            CloneRootNode.NodeType = nodeType;
            CloneRootNode.Parent = ParentNode;
            if (ParentNode != null)
            {
                ParentNode.IsExpanded = true;
                CloneRootNode.SetNodePath(ParentNode);
                ParentNode.ChildrenNodes.Add(CloneRootNode);
            }
            else
            {
                cloneNodes.Add(CloneRootNode);
            }
        }

        foreach (var child in ChildrenNodes)
            if (CloneRootNode == null)
                cloneNodes.AddRange(child.CloneAllCheckNodes(nodeType, ParentNode));
            else
                child.CloneAllCheckNodes(nodeType, CloneRootNode);
        return cloneNodes;
    }

    /// <summary>
    /// Copies the node unchecked and expanded, with copies of its children when withChildren is set.
    /// </summary>
    public TreeNodeModel CreateClone(bool withChildren)
    {
        TreeNodeModel clone = new()
        {
            Tag = Tag,
            Name = Name,
            IsExpanded = true,
            IconPath = IconPath,
            NodeType = NodeType,
            Nodeclass = Nodeclass,
            NodeTag = NodeTag
        };

        if (withChildren)
        {
            foreach (var child in ChildrenNodes)
            {
                TreeNodeModel childClone = child.CreateClone(true);
                childClone.Parent = clone;
                clone.ChildrenNodes.Add(childClone);
            }
        }
        return clone;
    }

    /// <summary>
    /// Gets the node's ancestors from its parent up to the root, preceded by the node itself unless
    /// excludeSelf is set.
    /// </summary>
    public IEnumerable<TreeNodeModel> GetAncestors(bool excludeSelf)
    {
        for (TreeNodeModel node = excludeSelf ? Parent : this; node != null; node = node.Parent)
            yield return node;
    }

    public void SetNodePath(TreeNodeModel ParentNode)
    {
        // NodePath is set only when ParentNode has a parent of its own. Otherwise it stays -1.
        if (ParentNode.Parent != null)
        {
            NodePath = ParentNode.Id;
        }
    }

    protected virtual void OnNodeExpanded(NodeEventArgs e)
    {
        NodeExpanded?.Invoke(this, e);
    }

    protected virtual void OnNodeSelected(NodeEventArgs e)
    {
        NodeSelected?.Invoke(this, e);
    }

    protected virtual void OnNodeChecked(NodeEventArgs e)
    {
        NodeChecked?.Invoke(this, e);
    }

    #region 属性

    [ObservableProperty] private int _Id = -1;
    [ObservableProperty] private string _Name;
    [ObservableProperty] private ImageSource _IconPath;
    [ObservableProperty] private int _NodePath = -1;
    private bool? _IsChecked = false;
    private bool _IsExpanded;
    private bool _IsSelect;
    [ObservableProperty] private SolidColorBrush _BackgroundColor;

    [ObservableProperty] private ObservableCollection<TreeNodeModel> _ChildrenNodes = new();

    #endregion
}

public class NodeEventArgs : EventArgs
{
    public NodeEventArgs(TreeNodeModel node)
    {
        Node = node;
    }

    public TreeNodeModel Node { get; }
}
