using CommunityToolkit.Mvvm.ComponentModel;
using Scada.Comm.Drivers.DrvOpcUa.Config;

namespace Scada.Comm.Drivers.DrvOpcUa.View.Models
{
    public partial class EditingOptionsVm : ObservableObject
    {
        // 默认变量编码：NodeId 使用节点ID，否则使用节点名称
        [ObservableProperty]
        private DefaultTagCode _DefaultTagCode;
    }
}
