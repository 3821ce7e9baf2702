/*
 * Code-behind for the IDE dialog view, which only loads its markup.
 */
using System.Windows.Controls;

namespace SelroTor.Views.Dialogs
{
    /// <summary>
    /// IDEDialogView.xaml 的交互逻辑
    /// </summary>
    public partial class IDEDialogView : UserControl
    {
        public IDEDialogView()
        {
            InitializeComponent();
        }
    }
}
