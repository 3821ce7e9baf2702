/*
 * Models a node of a checkable, expandable tree holding PLC variable query data. Setting IsChecked
 * to true or false pushes the value down through the children, then recomputes each ancestor as
 * true when all its children are checked, null when some are checked or partly checked, and false
 * otherwise. IsParentCheckUp stops children from recomputing their parent during that push.
 * Recursive walks over ChildrenNodes copy checked nodes into another tree and remove checked
 * children.
 */
using System.Collections.ObjectModel;
using System.Windows.Media;
using acp_idl.PlcAccess;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Scada.Comm.Drivers.DrvAcp.View.Models;

public partial class TreeNodeModel : ObservableObject
{
    public event EventHandler<NodeEventArgs>? NodeExpanded;
    public event EventHandler<NodeEventArgs>? NodeSelected;
    public event EventHandler<NodeEventArgs>? NodeChecked;

    public TreeNodeModel(int id = -1)
    {
        Id = id;
    }

    /// <summary>
    /// Copies display and PLC data from treeNode into a node under parentNode. Children are not
    /// copied, and parentNode must not be null because SetNodePath reads its Parent.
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
        ArrayDataLen = treeNode.ArrayDataLen;
        ArrayChildDataType = treeNode.ArrayChildDataType;
        IsArrayNode = treeNode.IsArrayNode;
        SetNodePath(parentNode);
    }

    public bool? IsChecked
    {
        get => _IsChecked;
        set
        {
            if (_IsChecked != value)
            {
                _IsChecked = value;
                OnPropertyChanged("IsChecked");


                // Only true and false cascade; a null value is neither pushed down nor used to
                // recompute the parent.
                if (_IsChecked != null)
                {
                    foreach (var child in ChildrenNodes)
                    {
                        // The flag makes the child's UpdateParentCheckedStatus return at once, so
                        // the parent is not recomputed for every child while its own value is
                        // being spread.
                        child.IsParentCheckUp = true;
                        child.IsChecked = value;
                        child.IsParentCheckUp = false;
                    }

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
                // 触发节点展开事件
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
                if (_IsSelect)
                    OnNodeSelected(new NodeEventArgs(this));
            }
        }
    }

    public TreeNodeModel Parent { get; set; }
    public object Tag { get; set; }
    internal VarQueryNode NodeTag { get; set; }
    public NodeType NodeType { get; set; }
    public VarQueryNodeType Nodeclass { get; set; }


    public bool IsParentCheckUp { get; set; }

    public int ArrayDataLen { get; set; }

    public string ArrayChildDataType { get; set; }

    public bool IsArrayNode { get; set; }

    private void UpdateParentCheckedStatus()
    {
        // The change came from the parent, whose state is already set, so only the flag is
        // cleared.
        if (IsParentCheckUp)
        {
            IsParentCheckUp = false;
            return;
        }

        if (Parent != null)
        {
            // A null child counts as checked here. Example: children true and false give the
            // parent null; true and true give true; false and false give false.
            var allChildrenChecked = Parent.ChildrenNodes.All(child => child.IsChecked == true);
            var anyChildChecked = Parent.ChildrenNodes.Any(child => child.IsChecked == true || child.IsChecked == null);
            if (allChildrenChecked)
            {
                Parent.IsChecked = true;
            }
            else if (anyChildChecked)
            {
                Parent.IsChecked = null;
            }
            else
            {
                Parent.IsChecked = false;
            }
            

            // The parent's setter only walks further up when its value changes to true or false;
            // this call carries the update up when it turns null or stays the same.
            Parent.UpdateParentCheckedStatus();
        }
    }


    /// <summary>
    ///     克隆所有选中的子节点
    /// </summary>
    /// <returns></returns>
    public ObservableCollection<TreeNodeModel> CloneAllCheckNodes(NodeType nodeType, TreeNodeModel ParentNode)
    {
        var cloneNodes = new ObservableCollection<TreeNodeModel>();
        // A node named NULL is skipped with its whole subtree; Name must not be null.
        if (Name.Equals("NULL")) return cloneNodes;
        TreeNodeModel CloneRootNode = null;
        // An unchecked node is not copied, but its children are still visited. They receive the
        // target parent, or with none a null parent, so their copies become top-level nodes.
        if (IsChecked == true)
        {
            CloneRootNode = new TreeNodeModel();
            CloneRootNode.Tag = Tag;
            CloneRootNode.Name = Name;
            CloneRootNode.IsExpanded = true;
            CloneRootNode.IconPath = IconPath;
            CloneRootNode.NodeType = nodeType;
            CloneRootNode.Nodeclass = Nodeclass;
            CloneRootNode.NodeTag = NodeTag;
            CloneRootNode.Parent = ParentNode;
            CloneRootNode.IsExpanded = true;
            CloneRootNode.ArrayDataLen = ArrayDataLen;
            CloneRootNode.ArrayChildDataType = ArrayChildDataType;
            CloneRootNode.IsArrayNode = IsArrayNode;
            // With a target parent the copy is attached to it and the returned collection stays
            // empty; without one the copy is returned as a new root. Copies start unchecked with
            // Id -1.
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
            // 作为新的根节点
        }

        // Example: R unchecked with checked A (checked child A1) and unchecked B (checked child
        // B1); R.CloneAllCheckNodes(t, null) returns A' and B1', with A1' under A'.
        foreach (var child in ChildrenNodes)
            if (ParentNode == null)
                cloneNodes.AddRange(child.CloneAllCheckNodes(nodeType, CloneRootNode));
            else
                child.CloneAllCheckNodes(nodeType, CloneRootNode ?? ParentNode);
        return cloneNodes;
    }

    public void RemoveAllCheckChildNodes()
    {
        if (ChildrenNodes.Count > 0)
        {
            // Only children checked true are removed; partly checked ones stay and are searched
            // below. The list is built first because an ObservableCollection cannot change while
            // being enumerated.
            var nodeListToRemove = ChildrenNodes.Where(item => item.IsChecked == true).ToList();
            if (nodeListToRemove.Count > 0)
                foreach (var child in nodeListToRemove)
                    ChildrenNodes.Remove(child);
            foreach (var child in ChildrenNodes) child.RemoveAllCheckChildNodes();
        }
    }

    /// <summary>
    /// Uses the parent's Id only when the parent is not a root, otherwise NodePath keeps -1.
    /// Example: root, then node Id 5, then child: the child gets 5. ParentNode must not be null.
    /// </summary>
    public void SetNodePath(TreeNodeModel ParentNode)
    {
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

    [ObservableProperty] public int _Id = -1;

    [ObservableProperty] private string _Name;
    [ObservableProperty] private ImageSource _IconPath;
    [ObservableProperty] private int _NodePath = -1;
    /// <summary>
    /// These three properties are written by hand because their setters raise events, and
    /// IsChecked's also cascades.
    /// </summary>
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
