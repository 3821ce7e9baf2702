// Stand-in for the base SCADA platform: common helpers.
namespace Scada
{
    public static class ScadaUtils
    {
        /// <summary>
        /// Marks a time of unspecified kind as UTC and converts a local time to UTC.
        /// </summary>
        public static DateTime EnsureUtcKind(this DateTime dateTime)
        {
            return dateTime.Kind switch
            {
                DateTimeKind.Utc => dateTime,
                DateTimeKind.Local => dateTime.ToUniversalTime(),
                _ => DateTime.SpecifyKind(dateTime, DateTimeKind.Utc)
            };
        }
    }
}
