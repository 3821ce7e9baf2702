/*
 * Code-behind for a markup-defined user control; construction only loads its declared layout
 * through InitializeComponent.
 */
namespace Scada.Comm.Drivers.DrvOpcUa.View.Views.UserControls
{
    public partial class CtrlSubscriptionView
    {
        public CtrlSubscriptionView()
        {
            InitializeComponent();
        }
    }
}
