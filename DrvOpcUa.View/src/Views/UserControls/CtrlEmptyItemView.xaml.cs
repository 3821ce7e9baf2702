/*
 * Code-behind for the empty item user control; its constructor only loads its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Scada.Comm.Drivers.DrvOpcUa.View.Views.UserControls;

/// <summary>
/// CtrlEmptyItemView.xaml 的交互逻辑
/// </summary>
public partial class CtrlEmptyItemView : UserControl
{
    public CtrlEmptyItemView()
    {
        InitializeComponent();
    }
}
