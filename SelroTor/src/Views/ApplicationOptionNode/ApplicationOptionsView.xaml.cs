/*
 * Code-behind for the application options view; it loads its markup and is marked with a
 * registration attribute naming ApplicationOptionsViewModel.
 */
using System.Windows.Controls;
using QualeNia.AutoRegister.Attributes;
using SelroTor.ViewModels.ApplicationOptionNode;

namespace SelroTor.Views.ApplicationOptionNode
{
    /// <summary>
    /// ApplicationOptionsView.xaml 的交互逻辑
    /// </summary>
    [RegisterAsView(typeof(ApplicationOptionsViewModel))]
    public partial class ApplicationOptionsView : UserControl
    {
        public ApplicationOptionsView()
        {
            InitializeComponent();
        }
    }
}
