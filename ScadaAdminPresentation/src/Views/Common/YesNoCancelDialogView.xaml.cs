using System.Windows.Controls;

namespace ScadaAdminPresentation.Views.Common
{
    /// <summary>
    /// A yes/no/cancel dialog; its DataContext is a YesNoCancelDialogViewModel.
    /// </summary>
    public partial class YesNoCancelDialogView : UserControl
    {
        public YesNoCancelDialogView()
        {
            InitializeComponent();
        }
    }
}
