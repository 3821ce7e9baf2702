using System.CodeDom.Compiler;
using System.Windows.Controls;
using System.Windows.Markup;

namespace SelroTor.Views.SystemConfig
{
    /// <summary>
    /// MaterialListManagerView.xaml 的交互逻辑
    /// </summary>
    public partial class MaterialListManagerView : UserControl
    {
        /// <summary>
        /// This view has no registration attribute, so it is not paired with a view model here.
        /// </summary>
        public MaterialListManagerView()
        {
            InitializeComponent();
        }
    }
}
