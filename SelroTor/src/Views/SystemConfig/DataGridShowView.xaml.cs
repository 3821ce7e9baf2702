/*
 * User control registered as the view for DataGridShowViewModel. The constructor only loads the
 * XAML, and the check combo box selection handler takes no action, so selection changes have no
 * code-behind effect.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Xceed.Wpf.Toolkit.Primitives;
using QualeNia.AutoRegister.Attributes;
using SelroTor.ViewModels.SystemConfig;

namespace SelroTor.Views.SystemConfig
{
    [RegisterAsView(typeof(DataGridShowViewModel))]
    /// <summary>
    /// DataGridShowView.xaml 的交互逻辑
    /// </summary>
    public partial class DataGridShowView : UserControl
    {
        public DataGridShowView()
        {
            InitializeComponent();
            
        }

        private void CheckComboBox_ItemSelectionChanged(object sender, ItemSelectionChangedEventArgs e)
        {
            
        }
    }
}
