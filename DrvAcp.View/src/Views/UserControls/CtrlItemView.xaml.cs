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
    /// CtrlItemView.xaml 的交互逻辑
    /// </summary>
    public partial class CtrlItemView : UserControl
    {
        public CtrlItemView()
        {
            InitializeComponent();
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            // Marking the event handled drops any typed text with a non-digit in it. For example,
            // "5" is accepted and "x" is rejected.
            e.Handled = regex.IsMatch(e.Text);
        }
    }
}
