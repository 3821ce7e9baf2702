/*
 * Code-behind for a user control whose text-input handler accepts only the digits 0 to 9.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Scada.Comm.Drivers.DrvAcp.View.Views.UserControls
{
    /// <summary>
    /// CtrlCommandView.xaml 的交互逻辑
    /// </summary>
    public partial class CtrlCommandView : UserControl
    {
        public CtrlCommandView()
        {
            InitializeComponent();
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            // Typed text containing any non-digit is marked handled and never reaches the box. For
            // example, "7" passes, while "a" or "-" is blocked.
            e.Handled = regex.IsMatch(e.Text);
        }
    }
}
