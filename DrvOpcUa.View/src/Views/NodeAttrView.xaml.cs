/*
 * Code-behind for the node attribute window, which only loads its XAML layout.
 */
using System.Windows;

namespace Scada.Comm.Drivers.DrvOpcUa.View.Views
{
    /// <summary>
    /// NodeAttrView.xaml 的交互逻辑
    /// </summary>
    public partial class NodeAttrView:Window
    {
        public NodeAttrView()
        {
            InitializeComponent();
        }
    }
}
