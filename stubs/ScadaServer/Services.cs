// Stand-in for the base platform's server host: the contracts it serves to the communicator and the web.
using System.Collections.Concurrent;
using Autofac;
using Bridavel.DatabaseSink.Interfaces;
using Bridavel.InfluxDBSink.Interfaces;
using Bridavel.MemoryCacheSink;
using ProtoBuf.Grpc;
using Scada.Contract;
using Scada.Contract.EventCenter.Dto;
using Scada.Data.Dto;
using Scada.Data.Dto.Commands;
using Scada.Data.Dto.DataQuery;
using Scada.Data.Models;
using Scada.Data.Models.EventLogDomain;
using Scada.Data.Services;
using Scada.Server.Interfaces;

namespace Scada.Server.Host
{
    /// <summary>
    /// Commands waiting for the communicator; a command stays until the communicator reports it
    /// handled by sending its ID back.
    /// </summary>
    public class CommandQueue
    {
        private readonly List<TeleCommand> commands = [];
        private long lastID;

        public long Enqueue(TeleCommand command)
        {
            lock (commands)
            {
                command.CommandID = ++lastID;
                command.CreationTime = DateTime.UtcNow;
                commands.Add(command);
                return command.CommandID;
            }
        }

        public TeleCommand Next(long commandToRemove, ICollection<int> deviceNums)
        {
            lock (commands)
            {
                commands.RemoveAll(c => c.CommandID == commandToRemove);
                return commands.FirstOrDefault(c => deviceNums.Contains(c.DeviceNum));
            }
        }
    }

    public class CollectorIngestionService(ServerHost host) : ICollectorIngestionContract
    {
        public async Task<WriteCurrentDataResponse> WriteChannelDataAsync(WriteCurrentDataRequest request, CallContext context = default)
        {
            foreach (Slice slice in request.Slices ?? [])
                await host.ProcessSliceAsync(slice);
            return new WriteCurrentDataResponse { SliceCount = request.Slices?.Length ?? 0 };
        }

        public Task<GetCommandResponse> GetCommandAsync(GetCommandRequest request, CallContext context = default)
        {
            return Task.FromResult(new GetCommandResponse
            {
                Command = host.Commands.Next(request.CommandToRemove, request.DeviceNums ?? [])
            });
        }
    }

    public class WebInteractionService(ServerHost host) : IWebInteractionContract
    {
        private readonly ConcurrentDictionary<long, int[]> cnlLists = new();
        private long lastListID;

        private IEventCenterFacade EventCenter => host.Scope.Resolve<IEventCenterFacade>();

        /// <summary>
        /// Reads the channels by number, caching the list when asked, or the cached list by ID;
        /// an unknown ID gives ID 0 and no data.
        /// </summary>
        public Task<ReadCurrentDataResponse> ReadChannelDataAsync(ReadCurrentDataRequest request, CallContext context = default)
        {
            long listID = 0;
            int[] cnlNums = request.CnlNums ?? [];

            if (request.CnlListID > 0)
            {
                if (cnlLists.TryGetValue(request.CnlListID, out cnlNums))
                    listID = request.CnlListID;
                else
                    cnlNums = [];
            }
            else if (request.UseCache && cnlNums.Length > 0)
            {
                listID = Interlocked.Increment(ref lastListID);
                cnlLists[listID] = cnlNums;
            }

            return Task.FromResult(new ReadCurrentDataResponse
            {
                CnlListId = listID,
                CnlDataArray = cnlNums.Select(n => host.GetCurrentData(n) ?? new CnlData()).ToArray()
            });
        }

        public Task<GetUserResponse> GetUserAsync(GetUserRequest request, CallContext context = default)
        {
            return Task.FromResult(new GetUserResponse { User = host.Config.Users.FirstOrDefault(u => u.UserID == request.UserID) });
        }

        public Task<WriteCommandResponse> SendCommandAsync(WriteCommandRequest request, CallContext context = default)
        {
            if (request.Command == null)
                return Task.FromResult(new WriteCommandResponse { ErrorMessage = "No command" });

            return Task.FromResult(new WriteCommandResponse
            {
                IsSuccessful = true,
                CommandID = host.Commands.Enqueue(request.Command)
            });
        }

        public async Task<AddEventResponse> AddEventAsync(AddEventRequest request, CallContext context = default)
        {
            return new AddEventResponse { EventId = await EventCenter.AddAsync(request.EventLog) };
        }

        public async Task<QueryEventResponse> QueryEventAsync(QueryEventLogRequest request, CallContext context = default)
        {
            return new QueryEventResponse { Data = await EventCenter.QueryAsync(request) };
        }

        public async Task<ReadRecentEventResponse> ReadRecentEventAsync(ReadRecentEventRequest request, CallContext context = default)
        {
            return new ReadRecentEventResponse { Data = await EventCenter.ReadRecentAsync(request.LastId) };
        }
    }

    /// <summary>
    /// Answers each query from the sink that keeps its data; without that sink the answer is empty.
    /// </summary>
    public class QueryService(ServerHost host) : IQueryContract
    {
        private T Sink<T>() where T : class => host.Scope.TryResolve(out T sink) ? sink : null;

        public async Task<QueryTrendResponse> QueryTrend(QueryTrendRequest request, CallContext context = default) =>
            Sink<IMemoryCacheSink>() is { } sink ? await sink.QueryTrend(request) : new();

        public async Task<QuerySeriesResponse> QuerySeries(QuerySeriesRequest request, CallContext context = default) =>
            Sink<IInfluxDBSink>() is { } sink ? await sink.QueryStatistics(request) : new();

        public async Task<QueryStatisticsResponse> QueryStats(QueryStatisticsRequest request, CallContext context = default) =>
            Sink<IDatabaseSink>() is { } sink ? await sink.QueryStatistics(request) : new();

        public async Task<QueryCalculateResponse> QueryCalc(QueryCalculateRequest request, CallContext context = default) =>
            Sink<IDatabaseSink>() is { } sink ? await sink.QueryCalculation(request) : new();
    }
}
