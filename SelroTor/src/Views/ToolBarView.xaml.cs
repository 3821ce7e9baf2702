/*
 * Toolbar tray registered as the view for ToolBarViewModel; deriving from ToolBarTray lets it
 * stand wherever a tray is expected, and the constructor only loads the XAML.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using QualeNia.AutoRegister.Attributes;
using SelroTor.ViewModels;

namespace SelroTor.Views;

[RegisterAsView(typeof(ToolBarViewModel))]
/// <summary>
/// ToolBarView.xaml 的交互逻辑
/// </summary>
public partial class ToolBarView : ToolBarTray
{
    public ToolBarView()
    {
        InitializeComponent();
    }
}
