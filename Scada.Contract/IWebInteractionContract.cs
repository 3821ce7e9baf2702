/*
 * Declares the code-first gRPC contract the web back end calls on the server, along with its
 * request and response messages. Each operation takes one request object and returns one response
 * object. protobuf-net serializes these by their DataMember Order numbers, so those numbers, not
 * the member names, form the wire layout. They must stay unchanged, and any new member needs a new
 * number. Client and server find the service by the name "Scada.WebInteraction", which both sides
 * must share.
 */
using System.Runtime.Serialization;
using ProtoBuf.Grpc;
using ProtoBuf.Grpc.Configuration;
using Scada.Contract.EventCenter.Dto;
using Scada.Data.Dto;
using Scada.Data.Dto.Commands;
using Scada.Data.Entities;
using Scada.Data.Models;
using Scada.Data.Models.EventLogDomain;
using Scada.Protocol;

namespace Scada.Contract
{
    /// <summary>
    /// What the web back end asks of the server.
    /// </summary>
    [Service("Scada.WebInteraction")]
    public interface IWebInteractionContract
    {
        Task<ReadCurrentDataResponse> ReadChannelDataAsync(ReadCurrentDataRequest request, CallContext context = default);
        Task<GetUserResponse> GetUserAsync(GetUserRequest request, CallContext context = default);
        Task<WriteCommandResponse> SendCommandAsync(WriteCommandRequest request, CallContext context = default);
        Task<AddEventResponse> AddEventAsync(AddEventRequest request, CallContext context = default);
        Task<QueryEventResponse> QueryEventAsync(QueryEventLogRequest request, CallContext context = default);
        Task<ReadRecentEventResponse> ReadRecentEventAsync(ReadRecentEventRequest request, CallContext context = default);
    }
}

namespace Scada.Data.Dto
{
    /// <summary>
    /// Current data of the channels given by number, or of a channel list the server cached
    /// earlier under CnlListID.
    /// </summary>
    [DataContract]
    public class ReadCurrentDataRequest
    {
        [DataMember(Order = 1)] public int[] CnlNums { get; set; }
        /// <summary>
        /// With UseCache the server may keep the requested list; the ID comes back in
        /// ReadCurrentDataResponse.CnlListId, and 0 there means nothing was cached.
        /// </summary>
        [DataMember(Order = 2)] public bool UseCache { get; set; }
        [DataMember(Order = 3)] public long CnlListID { get; set; }
    }

    /// <summary>
    /// CnlListId is the cached list's ID, or 0 when the list is unknown or was not cached.
    /// </summary>
    [DataContract]
    public class ReadCurrentDataResponse
    {
        [DataMember(Order = 1)] public long CnlListId { get; set; }
        /// <summary>
        /// The initializer keeps the array non-null when no channel data is returned, because an
        /// empty collection puts nothing on the wire.
        /// </summary>
        [DataMember(Order = 2)] public CnlData[] CnlDataArray { get; set; } = [];
    }

    [DataContract]
    public class GetUserRequest
    {
        [DataMember(Order = 1)] public int UserID { get; set; }
    }

    [DataContract]
    public class GetUserResponse
    {
        [DataMember(Order = 1)] public User User { get; set; }
    }
}

namespace Scada.Data.Dto.Commands
{
    [DataContract]
    public class WriteCommandRequest
    {
        [DataMember(Order = 1)] public TeleCommand Command { get; set; }
        [DataMember(Order = 2)] public WriteCommandFlags Flags { get; set; }
    }

    [DataContract]
    public class WriteCommandResponse
    {
        [DataMember(Order = 1)] public bool IsSuccessful { get; set; }
        [DataMember(Order = 2)] public bool TransmitToClients { get; set; }
        [DataMember(Order = 3)] public string ErrorMessage { get; set; }
        [DataMember(Order = 4)] public long CommandID { get; set; }
    }
}

namespace Scada.Contract.EventCenter.Dto
{
    [DataContract]
    public class AddEventRequest
    {
        [DataMember(Order = 1)] public EventLog EventLog { get; set; }
    }

    [DataContract]
    public class AddEventResponse
    {
        [DataMember(Order = 1)] public Guid EventId { get; set; }
    }

    [DataContract]
    public class QueryEventResponse
    {
        /// <summary>
        /// One page of matching events, with the paging values carried alongside the items.
        /// </summary>
        [DataMember(Order = 1)] public PagedResult<EventLog> Data { get; set; }
    }

    /// <summary>
    /// Asks for the recent events after LastId; without it, the newest ones.
    /// </summary>
    [DataContract]
    public class ReadRecentEventRequest
    {
        [DataMember(Order = 1)] public Guid? LastId { get; set; }
    }

    [DataContract]
    public class ReadRecentEventResponse
    {
        /// <summary>
        /// Starts empty so a reply with no events deserializes as an empty list rather than null,
        /// since protobuf writes nothing for an empty list.
        /// </summary>
        [DataMember(Order = 1)] public List<EventLog> Data { get; set; } = [];
    }
}
