/*
 * Roles management user control registered as the view for RolesManagerViewModel; it loads its
 * XAML and holds a visual-tree search helper and a grid mouse-down handler that takes no action.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using QualeNia.AutoRegister.Attributes;
using SelroTor.ViewModels.SystemConfig;

namespace SelroTor.Views.SystemConfig
{
    [RegisterAsView(typeof(RolesManagerViewModel))]
    /// <summary>
    /// RolesManagerView.xaml 的交互逻辑
    /// </summary>
    public partial class RolesManagerView : UserControl
    {
        public RolesManagerView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Walks up the visual tree starting with child itself and returns the first element of
        /// type T, or null once the root is passed without a match.
        /// </summary>
        private static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            while (child != null && !(child is T))
            {
                child = VisualTreeHelper.GetParent(child);
            }
            return child as T;
        }
        private void DataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            
        }
    }
}
