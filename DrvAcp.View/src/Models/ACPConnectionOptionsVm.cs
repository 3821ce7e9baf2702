/*
 * Holds a device's connection settings as observable properties; the toolkit generator turns each
 * field into a notifying property named without the underscore, which is why the class is partial.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using sinsegye.acpsharp.acp.native;

namespace Scada.Comm.Drivers.DrvAcp.View.Models;

public partial class ACPConnectionOptionsVm : ObservableObject
{
    [ObservableProperty] private string _DeviceId;
    [ObservableProperty] private string _IPAddress;
    [ObservableProperty] private string _Version;
    [ObservableProperty] private ushort _Port;
    [ObservableProperty] private ACPNativeMethods.ConnectionType _ConnectionType;
    [ObservableProperty] private int _SendTimeoutMS;
    [ObservableProperty] private int _RecTimeoutMS;
    [ObservableProperty] private bool _IsReconnection;
}
