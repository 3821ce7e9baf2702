using System.Windows;
using System.Windows.Controls;
namespace Scada.Comm.Drivers.DrvOpcUa.View.Profiles
{
    public static class TreeViewHelper
    {
        /// <summary>
        /// Binds two-way by default, so the view model receives the node the user selects in the
        /// tree. The default is an object no bound value equals, so the first bound value, null
        /// included, attaches the handler.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.RegisterAttached("SelectedItem",
                typeof(object),
                typeof(TreeViewHelper),
                new FrameworkPropertyMetadata(new object(), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedItemChanged));

        public static object GetSelectedItem(DependencyObject obj) =>
            obj.GetValue(SelectedItemProperty);

        public static void SetSelectedItem(DependencyObject obj, object value) =>
            obj.SetValue(SelectedItemProperty, value);

        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TreeView treeView)
            {
                // Removing the handler before adding it again keeps repeated value changes from
                // attaching it more than once.
                treeView.SelectedItemChanged -= OnTreeViewSelectedItemChanged;
                treeView.SelectedItemChanged += OnTreeViewSelectedItemChanged;
            }
        }

        private static void OnTreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (sender is TreeView treeView)
            {
                // Copies the tree's selection back into the attached property, which then flows to
                // the bound view model.
                SetSelectedItem(treeView, treeView.SelectedItem);
            }
        }
    }
}
