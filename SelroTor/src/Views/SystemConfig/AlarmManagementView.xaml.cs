/*
 * Code-behind for the alarm management user control, registered as the view for
 * AlarmManagementViewModel; it only loads its XAML.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using QualeNia.AutoRegister.Attributes;
using SelroTor.ViewModels.SystemConfig;

namespace SelroTor.Views.SystemConfig
{
    [RegisterAsView(typeof(AlarmManagementViewModel))]
    /// <summary>
    /// AlarmManagementView.xaml 的交互逻辑
    /// </summary>
    public partial class AlarmManagementView : UserControl
    {
        public AlarmManagementView()
        {
            InitializeComponent();
        }
    }
}
