/*
 * Shows the project tree control taken from the injected FrmMain inside this WPF user control,
 * assigning it to the XAML host element once InitializeComponent has created that element.
 */
using Scada.Admin.App.Forms;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using QualeNia.AutoRegister.Attributes;

namespace SelroTor.Views;

[RegisterAsView]
/// <summary>
/// ProjectTreeView.xaml 的交互逻辑
/// </summary>
public partial class ProjectTreeView : UserControl
{
    private readonly FrmMain frmMain;
    private UserControl TreeManager;
    public ProjectTreeView(FrmMain frmMain)
    {
        this.frmMain = frmMain;
        this.InitializeComponent();
        host.Child = frmMain.ProjectTree;
    }
}
