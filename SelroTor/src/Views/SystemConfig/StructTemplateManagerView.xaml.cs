/*
 * User control registered as the view for StructTemplateManagerViewModel. The constructor only
 * loads the XAML, and the grid double-click handler takes no action, so double-clicks have no
 * code-behind effect.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using QualeNia.AutoRegister.Attributes;
using SelroTor.ViewModels.SystemConfig;
using SelroTor.ViewManagers;

namespace SelroTor.Views.SystemConfig
{
    [RegisterAsView(typeof(StructTemplateManagerViewModel))]
    /// <summary>
    /// StructTemplateManagerView.xaml 的交互逻辑
    /// </summary>
    public partial class StructTemplateManagerView : UserControl
    {
        public StructTemplateManagerView()
        {
            InitializeComponent();
        }

        private void DataGrid_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

        }
    }
}
