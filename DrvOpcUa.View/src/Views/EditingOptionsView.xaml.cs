/*
 * Code-behind for the editing options window; its constructor only loads the layout defined in
 * XAML.
 */
using System.Windows;

namespace Scada.Comm.Drivers.DrvOpcUa.View.Views
{
    /// <summary>
    /// EditingOptionsView.xaml 的交互逻辑
    /// </summary>
    public partial class EditingOptionsView : Window
    {
        public EditingOptionsView()
        {
            InitializeComponent();
        }
    }
}
