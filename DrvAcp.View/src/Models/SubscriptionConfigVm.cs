/*
 * Observable settings for one subscription: active flag, display name, publishing interval, id and
 * the read item collection, each exposed as a generated notifying property.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Scada.Comm.Drivers.DrvAcp.View.Models;

public partial class SubscriptionConfigVm : ObservableObject
{
    [ObservableProperty] private bool _Active;
    [ObservableProperty] private string _DisplayName;
    [ObservableProperty] private int _PublishingInterval;

    [ObservableProperty] private ObservableCollection<ReadItem> _Items;

    [ObservableProperty] private int _Id;
}
