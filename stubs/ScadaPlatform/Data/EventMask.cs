// Stand-in for the base SCADA platform: a channel's event mask and the channel types it knows.
namespace Scada.Data.Models
{
    /// <summary>
    /// Which events a channel raises, as the bits of Value: 1 enabled, 64 on status change, 128 on command.
    /// </summary>
    public class EventMask
    {
        public bool Enabled { get; set; }
        public bool StatusChange { get; set; }
        public bool Command { get; set; }

        public int Value => (Enabled ? 1 : 0) | (StatusChange ? 64 : 0) | (Command ? 128 : 0);
    }

    /// <summary>
    /// IDs of the channel types in the configuration database's channel type table.
    /// </summary>
    public static class KnownCnlTypes
    {
        public const int Input = 1;
        public const int Output = 5;
    }
}
