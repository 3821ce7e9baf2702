/*
 * Lists four alarm kinds, numbered implicitly 0 to 3 in declaration order.
 */
namespace SelroTor.Models {
    public enum AlarmType {
        CustomAlarm,
        CommunicatorAlarm,
        ServerAlarm,
        WebAlarm,
    }
}
