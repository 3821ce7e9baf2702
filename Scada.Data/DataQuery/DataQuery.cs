using System.Runtime.Serialization;
using Scada.Data.Models;

namespace Scada.Data.Dto.DataQuery
{
    /// <summary>
    /// How a query picks its time span: the recent past up to now, the whole cache buffer, fixed
    /// start and end times, or a window of given length that ends now.
    /// </summary>
    public enum QueryMode
    {
        Realtime,
        RealtimeBuffer,
        Range,
        Slide
    }

    public enum OrderType
    {
        Asc,
        Desc
    }

    public enum Unit
    {
        Second,
        Minute,
        Hour,
        Day
    }

    /// <summary>
    /// Time span of a query: TimeStart to TimeEnd in Range mode, the last Duration DurationUnits in
    /// Slide mode.
    /// </summary>
    public interface ITimeSpanQuery
    {
        QueryMode Mode { get; }
        DateTime? TimeStart { get; }
        DateTime? TimeEnd { get; }
        int Duration { get; }
        Unit DurationUnit { get; }
    }

    [DataContract]
    public class QueryTrendRequest
    {
        [DataMember(Order = 1)] public List<string> Cnls { get; set; } = [];
        [DataMember(Order = 2)] public QueryMode Mode { get; set; }
        [DataMember(Order = 3)] public DateTime? TimeStart { get; set; }
        [DataMember(Order = 4)] public DateTime? TimeEnd { get; set; }
        /// <summary>
        /// Length of the realtime span in milliseconds.
        /// </summary>
        [DataMember(Order = 5)] public int? Duration { get; set; }
        [DataMember(Order = 6)] public OrderType Order { get; set; }
    }

    [DataContract]
    public class QueryTrendResponse
    {
        [DataMember(Order = 1)] public List<DateTime> Timestamp { get; set; } = [];
        [DataMember(Order = 2)] public Dictionary<string, List<double>> ResultSet { get; set; } = [];
    }

    [DataContract]
    public class QuerySeriesRequest : ITimeSpanQuery
    {
        [DataMember(Order = 1)] public List<string> Cnls { get; set; } = [];
        [DataMember(Order = 2)] public QueryMode Mode { get; set; }
        [DataMember(Order = 3)] public DateTime? TimeStart { get; set; }
        [DataMember(Order = 4)] public DateTime? TimeEnd { get; set; }
        [DataMember(Order = 5)] public int Duration { get; set; }
        [DataMember(Order = 6)] public Unit DurationUnit { get; set; } = Unit.Minute;
        [DataMember(Order = 7)] public OrderType Order { get; set; }
        [DataMember(Order = 8)] public int? Limit { get; set; }
    }

    [DataContract]
    public class QuerySeriesResponse
    {
        [DataMember(Order = 1)] public List<DateTime> Timestamp { get; set; } = [];
        [DataMember(Order = 2)] public Dictionary<string, List<double>> ResultSet { get; set; } = [];
    }

    /// <summary>
    /// Statistics per WindowUnit slot. A channel is written as number and statistic, for example
    /// "101.AVG"; without a statistic it gives AVG.
    /// </summary>
    [DataContract]
    public class QueryStatisticsRequest : ITimeSpanQuery
    {
        [DataMember(Order = 1)] public List<string> Cnls { get; set; } = [];
        [DataMember(Order = 2)] public QueryMode Mode { get; set; }
        [DataMember(Order = 3)] public DateTime? TimeStart { get; set; }
        [DataMember(Order = 4)] public DateTime? TimeEnd { get; set; }
        [DataMember(Order = 5)] public int Duration { get; set; }
        [DataMember(Order = 6)] public Unit DurationUnit { get; set; } = Unit.Minute;
        [DataMember(Order = 7)] public Unit WindowUnit { get; set; } = Unit.Minute;
        [DataMember(Order = 8)] public OrderType Order { get; set; }
        [DataMember(Order = 9)] public int? Limit { get; set; }

        /// <summary>
        /// Gets the whole span, starting at a WindowUnit boundary, and its slots of one WindowUnit.
        /// </summary>
        public (TimeRange, SortedSet<TimeRange>) GetRange(DateTime now)
        {
            var (start, end) = this.GetSpan(now);
            start = WindowUnit.Truncate(start);
            var segments = new SortedSet<TimeRange>();
            DateTime t = start;

            for (; t < end; t = WindowUnit.Add(t, 1))
                segments.Add(new TimeRange(t, WindowUnit.Add(t, 1), false));

            return (new TimeRange(start, t, false), segments);
        }

        public List<string> GetCnlCodes() => Cnls.GetCnlCodes();
    }

    [DataContract]
    public class QueryStatisticsResponse
    {
        [DataMember(Order = 1)] public List<DateTime> Timestamp { get; set; } = [];
        [DataMember(Order = 2)] public Dictionary<string, List<double>> ResultSet { get; set; } = [];
    }

    /// <summary>
    /// One figure per channel over the whole span, from the minute or hour summaries by Unit.
    /// Channels are written as in <see cref="QueryStatisticsRequest"/>.
    /// </summary>
    [DataContract]
    public class QueryCalculateRequest : ITimeSpanQuery
    {
        [DataMember(Order = 1)] public List<string> Cnls { get; set; } = [];
        [DataMember(Order = 2)] public QueryMode Mode { get; set; }
        [DataMember(Order = 3)] public DateTime? TimeStart { get; set; }
        [DataMember(Order = 4)] public DateTime? TimeEnd { get; set; }
        [DataMember(Order = 5)] public int Duration { get; set; }
        [DataMember(Order = 6)] public Unit DurationUnit { get; set; } = Unit.Minute;
        [DataMember(Order = 7)] public Unit Unit { get; set; } = Unit.Minute;

        public TimeRange GetRange(DateTime now)
        {
            var (start, end) = this.GetSpan(now);
            return new TimeRange(start, end, false);
        }

        public List<string> GetCnlCodes() => Cnls.GetCnlCodes();
    }

    [DataContract]
    public class QueryCalculateResponse
    {
        [DataMember(Order = 1)] public Dictionary<string, double> ResultSet { get; set; } = [];
    }

    public static class DataQueryExtensions
    {
        public const string DefaultStatistic = "AVG";

        /// <summary>
        /// Gets the time to add to now to reach the start of a sliding span.
        /// </summary>
        public static TimeSpan CalcTimeSpan(this ITimeSpanQuery query)
        {
            return DateTime.MinValue - query.DurationUnit.Add(DateTime.MinValue, Math.Abs(query.Duration));
        }

        /// <summary>
        /// Gets the start and end of the query's span; a range takes the sliding span's bounds
        /// where it has none.
        /// </summary>
        public static (DateTime Start, DateTime End) GetSpan(this ITimeSpanQuery query, DateTime now)
        {
            DateTime start = now.Add(query.CalcTimeSpan());
            return query.Mode == QueryMode.Range
                ? (query.TimeStart ?? start, query.TimeEnd ?? now)
                : (start, now);
        }

        /// <summary>
        /// Splits "101.AVG" into the channel "101" and the statistic "AVG".
        /// </summary>
        public static (string, string) GetChannelParts(this string cnl)
        {
            int pos = cnl.IndexOf('.');
            return pos < 0 ? (cnl, DefaultStatistic) : (cnl[..pos], cnl[(pos + 1)..]);
        }

        public static List<string> GetCnlCodes(this IEnumerable<string> cnls)
        {
            return cnls?.Select(c => c.GetChannelParts().Item1).Distinct().ToList() ?? [];
        }

        public static DateTime Add(this Unit unit, DateTime time, int count)
        {
            return unit switch
            {
                Unit.Second => time.AddSeconds(count),
                Unit.Minute => time.AddMinutes(count),
                Unit.Hour => time.AddHours(count),
                _ => time.AddDays(count)
            };
        }

        public static DateTime Truncate(this Unit unit, DateTime time)
        {
            long ticks = unit switch
            {
                Unit.Second => TimeSpan.TicksPerSecond,
                Unit.Minute => TimeSpan.TicksPerMinute,
                Unit.Hour => TimeSpan.TicksPerHour,
                _ => TimeSpan.TicksPerDay
            };
            return new DateTime(time.Ticks - time.Ticks % ticks, time.Kind);
        }
    }
}
