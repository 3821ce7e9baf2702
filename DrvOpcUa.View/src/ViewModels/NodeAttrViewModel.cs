/*
 * Declares a view model with no state or commands; ViewModelLocatorCustom registers it and caches
 * one shared instance.
 */
using Scada.Comm.Drivers.DrvOpcUa.Config;
using Scada.Comm.Drivers.DrvOpcUa.View.Models;
using QualeNia.Language;
using SelroTor.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Scada.Comm.Drivers.DrvOpcUa.View.ViewModels
{
    public partial class NodeAttrViewModel: ViewModelBase
    {

        public NodeAttrViewModel()
        {

        }
    }
}
