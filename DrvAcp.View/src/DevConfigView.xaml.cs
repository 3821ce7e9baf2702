/*
 * Code-behind for a WPF user control whose TryFocus method moves keyboard focus to one of the
 * control's own named elements, given that element's name.
 */
using ScadaAdminPresentationCommon.Interfaces;
using System.Windows;
using System.Windows.Controls;

namespace Scada.Comm.Drivers.DrvAcp.View
{
    /// <summary>
    /// DevConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class DevConfigView : UserControl,IFocusHandler
    {
        public DevConfigView()
        {
            InitializeComponent();
        }
        public void TryFocus(string target)
        {
            // A name missing from this control's XAML namescope, or one that names something other
            // than a FrameworkElement, is silently ignored.
            if (FindName(target) is not FrameworkElement element)
            {
                return;
            }

            element.Focus();
        }
    }
}
