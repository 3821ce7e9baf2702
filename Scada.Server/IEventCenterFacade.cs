using Scada.Data.Models.EventLogDomain;

namespace Scada.Server.Interfaces
{
    /// <summary>
    /// The event center as the server's modules and services see it.
    /// </summary>
    public interface IEventCenterFacade
    {
        Task<Guid> AddAsync(EventLog evt);
        Task<PagedResult<EventLog>> QueryAsync(QueryEventLogRequest options);
        /// <summary>
        /// Gets the buffered events after the one given; IsInitial tells that the cursor was not
        /// found and the newest events are returned instead.
        /// </summary>
        Task<(List<EventLog> Events, bool IsInitial)> ReadSinceAsync(Guid? fromEventId, int max = 5000);
        Task<List<EventLog>> ReadRecentAsync(Guid? fromEventId, int max = 5000);
    }
}
