/*
 * Code-behind for a user control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Scada.Comm.Drivers.DrvAcp.View.Views.UserControls
{
    /// <summary>
    /// CtrlSubscriptionView.xaml 的交互逻辑
    /// </summary>
    public partial class CtrlSubscriptionView : UserControl
    {
        public CtrlSubscriptionView()
        {
            InitializeComponent();
        }
    }
}
