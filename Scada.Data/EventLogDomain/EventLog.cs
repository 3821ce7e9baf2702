/*
 * Defines the event record kept by the event center and the filter and page types used to query
 * it. All are DataContract classes serialized by their Order numbers. EventType is a flags enum,
 * so a filter can ask for several kinds in one value. In QueryEventLogRequest, unset nullable and
 * string filters are left null, and PagedResult carries one page of results.
 */
using System.Runtime.Serialization;

namespace Scada.Data.Models.EventLogDomain
{
    /// <summary>
    /// Event kinds as bits, so a query can ask for several at once.
    /// </summary>
    [Flags]
    public enum EventType
    {
        /// <summary>
        /// Alarm is bit 1, not 0, so it stays distinct when combined; any added kind needs its own
        /// power of two (2, 4, ...) to keep combinations unambiguous.
        /// </summary>
        Alarm = 1
    }

    public enum EventLevel
    {
        /// <summary>
        /// Info is 0, the enum default, so an event whose level was never set reads as Info.
        /// </summary>
        Info,
        Warning,
        Error
    }

    /// <summary>
    /// One event kept by the event center.
    /// </summary>
    [DataContract]
    public class EventLog
    {
        [DataMember(Order = 1)] public Guid EventId { get; set; }
        [DataMember(Order = 2)] public EventType EventType { get; set; }
        [DataMember(Order = 3)] public EventLevel EventLevel { get; set; }
        [DataMember(Order = 4)] public string TriggerId { get; set; }
        /// <summary>
        /// This time keeps its DateTimeKind over the wire because ContractModel turns on
        /// IncludeDateTimeKind, so a UTC trigger time arrives as UTC.
        /// </summary>
        [DataMember(Order = 5)] public DateTime TriggerTime { get; set; }
        [DataMember(Order = 6)] public string EventStatus { get; set; }
        [DataMember(Order = 7)] public string Description { get; set; }
        [DataMember(Order = 8)] public DateTime? AcknowledgedTime { get; set; }
        [DataMember(Order = 9)] public string AdditionalInfo { get; set; }
        [DataMember(Order = 10)] public string Source { get; set; }
        [DataMember(Order = 11)] public Guid? RelatedEventId { get; set; }
    }

    /// <summary>
    /// Filter and page of an event query; unset filters match everything.
    /// </summary>
    [DataContract]
    public class QueryEventLogRequest
    {
        /// <summary>
        /// Without explicit values the query asks for page 1 with 20 items per page.
        /// </summary>
        [DataMember(Order = 1)] public int Page { get; set; } = 1;
        [DataMember(Order = 2)] public int PageSize { get; set; } = 20;
        [DataMember(Order = 3)] public EventType? EventType { get; set; }
        [DataMember(Order = 4)] public EventLevel? EventLevel { get; set; }
        [DataMember(Order = 5)] public string EventStatus { get; set; }
        [DataMember(Order = 6)] public string Source { get; set; }
        [DataMember(Order = 7)] public string DescriptionContains { get; set; }
        [DataMember(Order = 8)] public DateTime? StartTriggerTime { get; set; }
        [DataMember(Order = 9)] public DateTime? EndTriggerTime { get; set; }
        [DataMember(Order = 10)] public bool Desc { get; set; }
    }

    [DataContract]
    public class PagedResult<T>
    {
        [DataMember(Order = 1)] public long Total { get; set; }
        [DataMember(Order = 2)] public int Page { get; set; }
        [DataMember(Order = 3)] public int PageSize { get; set; }
        /// <summary>
        /// Starts empty so a page with no matches is an empty list rather than null.
        /// </summary>
        [DataMember(Order = 4)] public List<T> Items { get; set; } = [];
    }
}
