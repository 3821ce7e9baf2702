using System.Windows.Controls;

namespace ScadaAdminPresentation.Views.Common
{
    /// <summary>
    /// An information or confirmation dialog; its DataContext is an InfoViewModel.
    /// </summary>
    public partial class InfoView : UserControl
    {
        public InfoView()
        {
            InitializeComponent();
        }
    }
}
