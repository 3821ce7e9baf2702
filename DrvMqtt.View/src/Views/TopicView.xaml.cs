using System.Windows;
using System.Windows.Controls;
namespace Scada.Comm.Drivers.DrvMqtt.View.Views
{
    /// <summary>
    /// Interaction logic for TopicView.xaml
    /// </summary>
    public partial class TopicView : UserControl
    {
        public TopicView()
        {
            // This control has no code-behind logic; its behaviour comes from XAML bindings.
            InitializeComponent();
        }
    }
}
