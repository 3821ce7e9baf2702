/*
 * Code-behind for the command user control; its constructor only loads the layout defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Scada.Comm.Drivers.DrvOpcUa.View.Views.UserControls;

/// <summary>
/// CtrlCommandView.xaml 的交互逻辑
/// </summary>
public partial class CtrlCommandView : UserControl
{
    public CtrlCommandView()
    {
        InitializeComponent();
    }
}
