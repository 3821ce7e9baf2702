/*
 * Menu registered as the view for TopMenuViewModel; it derives from the WPF Menu so it can be used
 * anywhere a Menu is, and the constructor only loads its XAML.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using QualeNia.AutoRegister.Attributes;
using SelroTor.ViewModels;

namespace SelroTor.Views;
[RegisterAsView(typeof(TopMenuViewModel))]
/// <summary>
/// TopMenuView.xaml 的交互逻辑
/// </summary>
public partial class TopMenuView : System.Windows.Controls.Menu
{
    public TopMenuView()
    {
        InitializeComponent();
    }
}
