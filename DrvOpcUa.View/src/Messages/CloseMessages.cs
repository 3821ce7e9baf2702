namespace Scada.Comm.Drivers.DrvOpcUa.View.Messages;

/// <summary>
/// Message carrying a close flag, sent to close the security options view.
/// </summary>
public class CloseMessages
{
    public bool IsClose { get; set; }

    public CloseMessages(bool close)
    {
        IsClose = close;
    }
}
