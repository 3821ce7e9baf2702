/*
 * Holds one observable EditingOptionsVm for binding; the toolkit generates the notifying
 * EditingOptionsObj property from the field, and the empty constructor leaves it null.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Scada.Comm.Drivers.DrvOpcUa.Config;
using Scada.Comm.Drivers.DrvOpcUa.View.Messages;
using Scada.Comm.Drivers.DrvOpcUa.View.Models;
using SelroTor.ViewModels;

namespace Scada.Comm.Drivers.DrvOpcUa.View.ViewModels
{
    public partial class EditingOptionsViewModel :ViewModelBase
    {
        [ObservableProperty]
        private EditingOptionsVm _EditingOptionsObj;

        public EditingOptionsViewModel()
        {

        }
    }
}
