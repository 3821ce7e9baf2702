/*
 * Sends current-data slices to a collector and polls it for device commands over gRPC, through a
 * code-first ICollectorIngestionContract client built on a GrpcChannel. The constructor builds the
 * channel at once. Each public call first runs EnsureChannelReady, then blocks on the async call
 * with .Result. Errors are logged and not rethrown, and both a failed readiness check and a failed
 * call go through Reconnect. Reconnect rebuilds the channel and the service client, but at most
 * once per ReconnectIntervalSec after a successful rebuild.
 */
using Grpc.Net.Client;
using ProtoBuf.Grpc.Client;
using Scada.Client;
using Scada.Data.Dto;
using Scada.Data.Dto.Commands;
using Scada.Data.Models;
using Scada.Data.Services;
using Scada.Log;
using Scada.Protocol;

namespace Scada.Comm.Services
{
    public class CollectorInteraction : ICollectorInteraction
    {
        private readonly ILog _log;
        private readonly string _address;

        private GrpcChannel _channel;
        private ICollectorIngestionContract _ingestionService;

        private const int ReconnectIntervalSec = 5;
        private readonly object _sync = new();
        private DateTime _lastReconnectAttempt = DateTime.MinValue;
        /// <summary>
        /// ID of the last command returned by GetCommand, or 0 if there was none; it is protected,
        /// so derived classes can see it.
        /// </summary>
        protected Int64 lastCommandID = 0;

        public CollectorInteraction(ConnectionOptions appConfigConnectionOptions, ILog log)
        {
            _log = log ?? throw new ArgumentNullException(nameof(log));

            _address = $"http://{appConfigConnectionOptions.Host}:{appConfigConnectionOptions.Port+1}";

            _log.WriteInfo("[CollectorInteraction] Initializing GrpcChannel: " + _address);
            CreateChannel();
        }

        private void CreateChannel()
        {
            // Send and receive limits are each 128 MiB (134,217,728 bytes).
            _channel = GrpcChannel.ForAddress(_address, new GrpcChannelOptions
            {
                MaxReceiveMessageSize = 128 * 1024 * 1024,
                MaxSendMessageSize = 128 * 1024 * 1024
            });

            _ingestionService = GrpcClientFactory.CreateGrpcService<ICollectorIngestionContract>(_channel);
            _log.WriteInfo("[CollectorInteraction] GrpcChannel created.");
        }

        private bool Reconnect()
        {
            // A rebuild is skipped if the last successful one was under 5 seconds ago; the
            // MinValue start value lets the first attempt through. The time is read outside the
            // lock and is set only after a channel is rebuilt.
            if ((DateTime.UtcNow - _lastReconnectAttempt).TotalSeconds < ReconnectIntervalSec)
                return false;

            lock (_sync)
            {
                try
                {
                    _log.WriteWarning("[CollectorInteraction] Reconnecting channel...");
                    // The old channel is disposed before CreateChannel replaces both the channel
                    // and the service client.
                    _channel?.Dispose();
                    CreateChannel();
                    _lastReconnectAttempt = DateTime.UtcNow;
                    return true;
                }
                catch (Exception ex)
                {
                    _log.WriteError(ex,"[CollectorInteraction] Reconnection failed.");
                    return false;
                }
            }
        }

        private void EnsureChannelReady()
        {
            try
            {
                // Optional lightweight gRPC health check
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(2));
                // ConnectAsync waits for the channel to become ready; the task and the Wait share
                // a 2-second token, so a server that cannot be reached raises an exception within
                // about 2 seconds and triggers Reconnect.
                _channel.ConnectAsync(cts.Token).Wait(cts.Token);
            }
            catch
            {
                Reconnect();
            }
        }

        public void WriteCurrentData(ICollection<Slice> slices, WriteDataFlags flags)
        {
            try
            {
                EnsureChannelReady();

                var request = new WriteCurrentDataRequest
                {
                    Slices = slices.ToArray()
                };

                // Blocks until the server answers and discards the response; a failure reaches the
                // catch as an AggregateException.
                _ = _ingestionService.WriteChannelDataAsync(request).Result;
            }
            catch (Exception ex)
            {
                _log.WriteError(ex,"[CollectorInteraction] WriteCurrentData failed.");
                Reconnect();
            }
        }

        public TeleCommand GetCommand(List<int> deviceNums)
        {
            try
            {
                EnsureChannelReady();
                // The command returned by the previous poll is sent back in CommandToRemove, so
                // after command 42 the next request carries 42; when no command comes back, the
                // stored ID returns to 0.
                var response = _ingestionService.GetCommandAsync(new GetCommandRequest()
                {
                    CommandToRemove = lastCommandID,
                    DeviceNums = deviceNums
                }).Result;
                this.lastCommandID = response?.Command?.CommandID ?? 0;
                return response.Command;
            }
            catch (Exception ex)
            {
                _log.WriteError(ex, "[CollectorInteraction] GetCommand failed.");
                Reconnect();
                // Callers get null both when no command is pending and when the call failed.
                return null;
            }
        }

        public void WriteHistoricalData(int deviceSliceArchiveMask, Slice destSlice, WriteDataFlags flags)
        {
        }
    }
}
