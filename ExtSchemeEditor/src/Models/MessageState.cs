/*
 * Result state with two values: Success is 0, Error is 1.
 */
namespace Scada.Admin.Extensions.ExtSchemeEditor.Models
{
    public enum MessageState
    {
        Success=0,
        Error=1
    }
}
