/*
 * Code-behind for the item user control, which only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Scada.Comm.Drivers.DrvOpcUa.View.Views.UserControls;

/// <summary>
/// CtrlItemView.xaml 的交互逻辑
/// </summary>
public partial class CtrlItemView : UserControl
{
    public CtrlItemView()
    {
        InitializeComponent();
    }
}
