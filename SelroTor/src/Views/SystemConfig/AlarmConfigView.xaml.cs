/*
 * Code-behind for the alarm configuration user control; it only loads the layout defined in XAML.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace SelroTor.Views.SystemConfig
{
    /// <summary>
    /// AlarmConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class AlarmConfigView : UserControl
    {
        public AlarmConfigView()
        {
            InitializeComponent();
        }
    }
}
