namespace Scada.Comm.Drivers.DrvOpcUa.View.Models;

/// <summary>
/// Represents a set of OPC client options for the connection.
/// </summary>
public partial class OpcConnectionOptionsVm : ObservableObject
{
    /// <summary>
    /// Each field becomes a generated public property that raises PropertyChanged, so WPF bindings
    /// refresh when it changes.
    /// </summary>
    [ObservableProperty]
    private string _ServerUrl;
    [ObservableProperty]
    private MessageSecurityMode _SecurityMode;
    [ObservableProperty]
    private SecurityPolicy _SecurityPolicy;
    [ObservableProperty]
    private AuthenticationMode _AuthenticationMode;
    [ObservableProperty]
    private string _Username;
    [ObservableProperty]
    private string _Password;
}
