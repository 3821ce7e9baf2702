/*
 * Defines three alarm levels, numbered implicitly 0, 1 and 2 in declaration order.
 */
namespace SelroTor.Models {
    public enum AlarmLevel {
        Info,
        Warning,
        Error,
    }
}
