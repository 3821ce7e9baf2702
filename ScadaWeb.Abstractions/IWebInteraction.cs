using Scada.Data.Entities;
using Scada.Data.Models;
using Scada.Data.Models.EventLogDomain;
using Scada.Protocol;
using Scada.Server.Engine.Core;

namespace Scada.Web.Services;

/// <summary>
/// The web back end's calls to the server.
/// </summary>
public interface IWebInteraction
{
    /// <summary>
    /// Gets the channels' current data; with useCache the server keeps the list and returns its ID.
    /// </summary>
    CnlData[] GetCurrentData(int[] cnlNums, bool useCache, out long cnlListID);

    /// <summary>
    /// Gets the current data of a cached channel list; the ID becomes 0 when the server no longer knows it.
    /// </summary>
    CnlData[] GetCurrentData(ref long cnlListID);

    User GetUserByID(int userID);
    CommandResult SendCommand(TeleCommand command, WriteCommandFlags flags);
    Task<Guid> AddEventAsync(EventLog evt);
    Task<PagedResult<EventLog>> QueryEventAsync(QueryEventLogRequest options);
    Task<List<EventLog>> ReadRecentAsync(Guid? fromEventId);
}
