// Stand-in for the base SCADA platform: a time range.
namespace Scada.Data.Models
{
    /// <summary>
    /// A time range; ranges sort by end time, then start time.
    /// </summary>
    public readonly struct TimeRange : IComparable<TimeRange>
    {
        public TimeRange(DateTime startTime, DateTime endTime, bool endInclusive)
        {
            StartTime = startTime;
            EndTime = endTime;
            EndInclusive = endInclusive;
        }

        public DateTime StartTime { get; }
        public DateTime EndTime { get; }
        public bool EndInclusive { get; }

        public int CompareTo(TimeRange other)
        {
            int result = EndTime.CompareTo(other.EndTime);
            return result != 0 ? result : StartTime.CompareTo(other.StartTime);
        }
    }
}
