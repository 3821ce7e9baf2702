using System.Runtime.Serialization;
using ProtoBuf.Grpc;
using ProtoBuf.Grpc.Configuration;
using Scada.Data.Dto;
using Scada.Data.Dto.Commands;
using Scada.Data.Models;

namespace Scada.Data.Services
{
    /// <summary>
    /// What the communicator asks of the server: take current data, hand out queued commands.
    /// </summary>
    [Service("Scada.CollectorIngestion")]
    public interface ICollectorIngestionContract
    {
        Task<WriteCurrentDataResponse> WriteChannelDataAsync(WriteCurrentDataRequest request, CallContext context = default);
        Task<GetCommandResponse> GetCommandAsync(GetCommandRequest request, CallContext context = default);
    }
}

namespace Scada.Data.Dto
{
    [DataContract]
    public class WriteCurrentDataRequest
    {
        [DataMember(Order = 1)] public Slice[] Slices { get; set; } = [];
    }

    [DataContract]
    public class WriteCurrentDataResponse
    {
        [DataMember(Order = 1)] public int SliceCount { get; set; }
    }
}

namespace Scada.Data.Dto.Commands
{
    /// <summary>
    /// Removes the command handed out before, then asks for the next one of the devices.
    /// </summary>
    [DataContract]
    public class GetCommandRequest
    {
        [DataMember(Order = 1)] public long CommandToRemove { get; set; }
        [DataMember(Order = 2)] public List<int> DeviceNums { get; set; } = [];
    }

    /// <summary>
    /// Command is null when none is queued.
    /// </summary>
    [DataContract]
    public class GetCommandResponse
    {
        [DataMember(Order = 1)] public TeleCommand Command { get; set; }
    }
}
