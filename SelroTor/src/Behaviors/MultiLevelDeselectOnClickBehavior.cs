/*
 * Attaches to a control and climbs its ancestors, taking the visual parent where there is one and
 * the logical parent otherwise. It subscribes to PreviewMouseDown on each Window it passes and on
 * each element whose type name contains "DockingManager", and also on the application's main
 * window. Every hooked element is recorded in _rootAncestors so that OnDetaching can unsubscribe
 * them. When a press lands outside the associated control, or inside a DataGrid but within no cell
 * and no row, and the control is a DataGrid, the behavior commits pending edits and clears
 * SelectedItem.
 */
using Microsoft.Xaml.Behaviors;
using Scada.Admin.App.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

// ========== 完整有效的行为类：支持多级父容器，任意层级非 DataGrid 区域点击均取消选中 ==========
namespace SelroTor.Behaviors
{
    public class MultiLevelDeselectOnClickBehavior : Behavior<Control>
    {
        // 存储所有挂载了监听器的祖先元素，用于后续解绑
        private readonly List<DependencyObject> _rootAncestors = new();

        protected override void OnAttached()
        {
            base.OnAttached();

            // Only hooked elements enter this set, so reaching one of them a second time ends the
            // climb.
            var addedAncestors = new HashSet<DependencyObject>();
            // 从自身开始，向上遍历父元素和逻辑父容器
            DependencyObject current = AssociatedObject;
            // The loop ends when an element has neither a visual nor a logical parent, or when the
            // climb returns to an element it has already hooked.
            while (true)
            {
                // 1. 先尝试视觉树父元素（非逻辑树）
                DependencyObject parent = VisualTreeHelper.GetParent(current);
                if (parent == null)
                {
                    // 2. 若视觉树父元素为空，尝试逻辑树父元素（针对在 Tab、Expander 等内容中的控件）
                    parent = LogicalTreeHelper.GetParent(current);
                    // An element with no visual parent is often content hosted in a tab or an
                    // expander, which is reached only through the logical tree.
                    if (parent == null || addedAncestors.Contains(parent))
                        break;
                    current = parent;
                }
                else
                {
                    current = parent;
                }

                if (current == null || addedAncestors.Contains(current))
                    break;

                // 3. 挂载监听器：所有 Window 和 Docking 容器
                if (current is Window)
                {
                    if (!addedAncestors.Contains(current))
                    {
                        _rootAncestors.Add(current);
                        HookAncestor(current);
                        addedAncestors.Add(current);
                    }
                }
                // 检测多种停靠系统：AvalonDock 的 DockingManager、Telerik 的 RadDocking 等
                // 这样可以处理 ListBox 等控件可能在非 DataGrid 停靠面板中的情况
                if (current.GetType().Name.Contains("DockingManager"))
                {
                    if (!addedAncestors.Contains(current))
                    {
                        _rootAncestors.Add(current);
                        HookAncestor(current);
                        addedAncestors.Add(current);
                    }
                }
            }

            // 4. 保底挂载 Application.Current.MainWindow（不一定向上就是 Window）
            var mainWindow = Application.Current?.MainWindow;
            // The main window is hooked directly, not through HookAncestor, and is skipped when
            // the climb has already hooked it.
            if (mainWindow != null && !_rootAncestors.Contains(mainWindow))
            {
                mainWindow.PreviewMouseDown += OnAncestorMouseDown;
                _rootAncestors.Add(mainWindow);
            }
        }

        /// <summary>
        /// OfType&lt;UIElement&gt; keeps only UIElements, which are the only elements HookAncestor
        /// subscribed.
        /// </summary>
        protected override void OnDetaching()
        {
            // 遍历解绑所有挂载过的祖先元素
            foreach (var ancestor in _rootAncestors.OfType<UIElement>())
            {
                ancestor.PreviewMouseDown -= OnAncestorMouseDown;
            }

            _rootAncestors.Clear();
            base.OnDetaching();
        }

        /// <summary>
        /// 挂载预览鼠标按下事件
        /// </summary>
        private void HookAncestor(DependencyObject ancestor)
        {
            if (ancestor is UIElement element)
            {
                element.PreviewMouseDown += OnAncestorMouseDown;
            }
        }

        /// <summary>
        /// 核心逻辑：父容器区域鼠标按下时，判断是否在绑定 DataGrid 外部，是则取消选中 + 提交编辑
        /// </summary>
        private void OnAncestorMouseDown(object sender, MouseButtonEventArgs e)
        {
            // 获取实际点击的元素
            var clickedElement = e.OriginalSource as DependencyObject;
            bool isOutside = false;

            // An OriginalSource that is not a DependencyObject becomes null, IsDescendantOf
            // returns false for null, and the click therefore counts as outside.
            if (!IsDescendantOf(clickedElement, AssociatedObject))
            {
                isOutside = true;
            }
            else if (AssociatedObject is DataGrid dg)
            {
                // A click on a part of the grid that lies in neither a cell nor a row, such as the
                // empty area below the last row, finds both null and counts as outside.
                DataGridCell cell = FindParent<DataGridCell>(clickedElement);
                DataGridRow row = FindParent<DataGridRow>(clickedElement);

                if (cell == null && row == null)
                {
                    isOutside = true;
                }
            }

            // 制存并清除选中状态
            if (isOutside)
            {              
                if (AssociatedObject is DataGrid dataGrid)
                {
                    // 1. 提交编辑（保存未完成的编辑）
                    dataGrid.CommitEdit(DataGridEditingUnit.Cell, true);
                    dataGrid.CommitEdit();

                    // 3. 清除 DataGrid 选中状态
                    dataGrid.SelectedItem = null;
                }        
            }
        }

        // 判断元素是否为指定父容器的子元素（解决ListBoxItem/ItemsPresenter等子元素归属问题）
        private bool IsDescendantOf(DependencyObject obj, DependencyObject ancestor)
        {
            // The check starts with obj itself, so a click on the control itself counts as inside.
            while (obj != null)
            {
                if (obj == ancestor) return true;
                // 兼容视觉树和逻辑树
                obj = VisualTreeHelper.GetParent(obj) ?? LogicalTreeHelper.GetParent(obj);
            }
            return false;
        }

        /// <summary>
        /// 向上查找指定类型的父容器（用于判断点击元素是否属于DataGrid）
        /// </summary>
        private static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            // Starting from the child means that a clicked element which is itself a T is
            // returned.
            DependencyObject parent = child;
            while (parent != null)
            {
                if (parent is T target)
                    return target;
                // 视觉树中没有时，才向上找逻辑树
                parent = VisualTreeHelper.GetParent(parent) ?? LogicalTreeHelper.GetParent(parent);
            }
            // Null means no ancestor of type T was found on either tree.
            return null;
        }        
    }
}
