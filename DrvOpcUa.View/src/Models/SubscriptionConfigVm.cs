using System.Collections.ObjectModel;

namespace Scada.Comm.Drivers.DrvOpcUa.View.Models;

public partial class SubscriptionConfigVm : ObservableObject
{
    /// <summary>
    /// Settings for one subscription and the items it monitors.
    /// </summary>
    [ObservableProperty] private bool _Active;
    [ObservableProperty] private string _DisplayName;
    [ObservableProperty] private int _PublishingInterval;

    [ObservableProperty] private ObservableCollection<ItemConfigVm> _Items;

    [ObservableProperty] private int _Id;
}
