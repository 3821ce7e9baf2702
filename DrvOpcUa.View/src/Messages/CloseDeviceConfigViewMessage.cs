/*
 * Carries one Boolean flag, set by its constructor and settable afterwards.
 */
namespace Scada.Comm.Drivers.DrvOpcUa.View.Messages;

public class CloseDeviceConfigViewMessage
{
    public bool IsClose { get; set; }

    public CloseDeviceConfigViewMessage(bool close)
    {
        IsClose = close;
    }
}
