/*
 * Code-behind for the web configuration view, tied to WebConfigViewModel through a registration
 * attribute, with one text-input handler that lets only digits be typed.
 */
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;
using QualeNia.AutoRegister.Attributes;
using SelroTor.ViewModels.ApplicationOptionNode;

namespace SelroTor.Views.ApplicationOptionNode
{
    /// <summary>
    /// WebConfigView.xaml 的交互逻辑
    /// </summary>
    [RegisterAsView(typeof(WebConfigViewModel))]
    public partial class WebConfigView : UserControl
    {
        public WebConfigView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The pattern matches any run of non-digit characters, so typing "5" passes while "a" or
        /// "-" sets Handled and the character is dropped.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

    }
}
