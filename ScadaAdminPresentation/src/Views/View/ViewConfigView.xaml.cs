using System.Windows.Controls;

namespace ScadaAdminPresentation.Views.View
{
    /// <summary>
    /// Interaction logic for ViewConfigView.xaml
    /// </summary>
    public partial class ViewConfigView : UserControl
    {
        public ViewConfigView() : base()
        {
            // Builds the control from ViewConfigView.xaml; it holds no other logic.
            InitializeComponent();
        }
    }
}
