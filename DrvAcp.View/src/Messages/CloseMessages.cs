/*
 * Carries a single IsClose flag given to the constructor; the property stays settable after
 * creation.
 */
namespace Scada.Comm.Drivers.DrvAcp.View.Messages;

public class CloseMessages
{
    public bool IsClose { get; set; }

    public CloseMessages(bool close)
    {
        IsClose = close;
    }
}
