/*
 * Calls a remote service over gRPC using protobuf-net code-first proxies created from one
 * GrpcChannel. The synchronous calls first run EnsureChannelReady. It tries to connect within two
 * seconds, and on failure Reconnect disposes and recreates the channel and proxy at most once per
 * five seconds. These calls block on .Result and catch every exception: they log it and return an
 * empty array, null or a failed CommandResult. The async event methods skip the readiness check
 * and let exceptions reach the caller.
 */
using Grpc.Net.Client;
using ProtoBuf.Grpc.Client;
using Scada.Contract;
using Scada.Contract.EventCenter.Dto;
using Scada.Data.Dto;
using Scada.Data.Dto.Commands;
using Scada.Data.Entities;
using Scada.Data.Models;
using Scada.Data.Models.EventLogDomain;
using Scada.Log;
using Scada.Protocol;
using Scada.Server.Engine.Core;

namespace Scada.Web.Services;

internal sealed class WebInteraction : IWebInteraction, IDisposable
{
    private readonly ILog _log;
    private readonly string _address;
    private GrpcChannel _channel;
    private IWebInteractionContract _webService;

    private const int ReconnectIntervalSec = 5;
    private readonly object _sync = new();
    private DateTime _lastReconnectAttempt = DateTime.MinValue;

    public WebInteraction(Scada.Client.ConnectionOptions conn, ILog log)
    {
        _log = log ?? throw new ArgumentNullException(nameof(log));
        _address = $"http://{conn.Host}:{conn.Port + 1}";

        _log.WriteInfo("[WebInteraction] Initializing GrpcChannel: " + _address);
        CreateChannel();
    }

    // 创建 channel + 代理
    private void CreateChannel()
    {
        // 128 * 1024 * 1024 is 134,217,728 bytes, which caps both received and sent messages at
        // 128 MiB.
        _channel = GrpcChannel.ForAddress(
            _address,
            new GrpcChannelOptions
            {
                MaxReceiveMessageSize = 128 * 1024 * 1024,
                MaxSendMessageSize = 128 * 1024 * 1024
            });

        // The proxy is bound to this channel, so it is recreated every time the channel is.
        _webService = _channel.CreateGrpcService<IWebInteractionContract>();

        _log.WriteInfo("[WebInteraction] GrpcChannel created.");
    }

    // 控制重连频率
    private bool Reconnect()
    {
        // This read is outside the lock, so two threads can both pass the rate check; it is made
        // again under the lock, so only the first rebuilds the channel and the other keeps the new
        // one. The timestamp is updated only after a successful rebuild, so a failed attempt can be
        // retried at once.
        if ((DateTime.UtcNow - _lastReconnectAttempt).TotalSeconds < ReconnectIntervalSec)
            return false;

        lock (_sync)
        {
            if ((DateTime.UtcNow - _lastReconnectAttempt).TotalSeconds < ReconnectIntervalSec)
                return false;
            try
            {
                _log.WriteWarning("[WebInteraction] Reconnecting channel...");
                _channel?.Dispose();
                CreateChannel();
                _lastReconnectAttempt = DateTime.UtcNow;
                return true;
            }
            catch (Exception ex)
            {
                // The timestamp is not updated here. EnsureChannelReady ignores the false result,
                // so the next call proceeds on whatever channel is current.
                _log.WriteError(ex, "[WebInteraction] Reconnection failed.");
                return false;
            }
        }
    }

    // 保证 Channel 存在，并在状态错误时尝试重连
    private void EnsureChannelReady()
    {
        try
        {
            // 做一次快速连接尝试，失败则重建 channel
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(2));
            // Using the same token in Wait bounds the blocking to two seconds. A timeout,
            // cancellation or connection error lands in the catch below.
            _channel.ConnectAsync(cts.Token).Wait(cts.Token);
        }
        catch
        {
            // The outcome is ignored and the calling method continues either way. A failing RPC is
            // then handled by that method's own catch.
            Reconnect();
        }
    }

    // ===========================
    // 远程接口
    // ===========================
    public CnlData[] GetCurrentData(int[] cnlNums, bool useCache, out long cnlListID)
    {
        try
        {
            EnsureChannelReady();

            var request = new ReadCurrentDataRequest
            {
                CnlNums = cnlNums ?? throw new ArgumentNullException(nameof(cnlNums)),
                UseCache = useCache
            };

            var resp = _webService.ReadChannelDataAsync(request).Result;

            // This ID can later be passed to the ref overload, which sends only the ID and no
            // channel numbers.
            cnlListID = resp.CnlListId;
            return resp.CnlDataArray;
        }
        catch (Exception ex)
        {
            _log.WriteError(ex, "[WebInteraction] GetCurrentData failed.");
            cnlListID = 0;
            return Array.Empty<CnlData>();
        }
    }

    public CnlData[] GetCurrentData(ref long cnlListID)
    {
        try
        {
            EnsureChannelReady();

            var req = new ReadCurrentDataRequest
            {
                CnlListID = cnlListID
            };

            var resp = _webService.ReadChannelDataAsync(req).Result;
            cnlListID = resp.CnlListId;
            return resp.CnlDataArray;
        }
        catch (Exception ex)
        {
            // On failure, cnlListID keeps the value passed in, unlike the other overload, which
            // resets it to 0.
            _log.WriteError(ex, "[WebInteraction] GetCurrentData(ref) failed.");
            return Array.Empty<CnlData>();
        }
    }

    public User? GetUserByID(int userID)
    {
        try
        {
            EnsureChannelReady();
            // 构造请求对象
            var request = new GetUserRequest { UserID = userID };
            var resp = this._webService.GetUserAsync(request).Result;
            return resp.User;
        }
        catch (Exception ex)
        {
            _log.WriteError(ex, "[WebInteraction] GetUserByID failed.");
            return null;
        }
    }

    public CommandResult SendCommand(TeleCommand command, WriteCommandFlags flags)
    {
        try
        {
            EnsureChannelReady();

            var request = new WriteCommandRequest
            {
                Command = command,
                Flags = flags
            };

            var resp = this._webService.SendCommandAsync(request).Result;

            var result = new CommandResult
            {
                IsSuccessful = resp.IsSuccessful,
                TransmitToClients = resp.TransmitToClients,
                ErrorMessage = resp.ErrorMessage
            };

            // The server-assigned ID is written back into the caller's command object only when it
            // is positive and the command succeeded.
            if (resp.CommandID > 0 && result.IsSuccessful)
                command.CommandID = resp.CommandID;

            return result;
        }
        catch (Exception ex)
        {
            _log.WriteError(ex, "[WebInteraction] SendCommand failed.");
            // Any failure, including a failed connection or RPC, is reported as this fixed result
            // rather than as an exception.
            return new CommandResult
            {
                IsSuccessful = false,
                TransmitToClients = false,
                ErrorMessage = "Connection failed"
            };
        }
    }

    /// <summary>
    /// There is no readiness check or catch here, so connection and RPC errors surface to the
    /// awaiting caller.
    /// </summary>
    public async Task<Guid> AddEventAsync(EventLog evt)
    {
        var request = new AddEventRequest { EventLog = evt };
        var resp = await _webService.AddEventAsync(request);

        return resp.EventId;
    }

    public async Task<PagedResult<EventLog>> QueryEventAsync(QueryEventLogRequest options)
    {

        var resp = await _webService.QueryEventAsync(options);

        return resp.Data;
    }

    public async Task<List<EventLog>> ReadRecentAsync(Guid? fromEventId)
    {
        var req = new ReadRecentEventRequest { LastId = fromEventId };
        var resp = await _webService.ReadRecentEventAsync(req);
        return resp.Data;
    }

    /// <summary>
    /// Disposes only the current channel. The proxy created from it is not used afterwards.
    /// </summary>
    public void Dispose() => _channel?.Dispose();
}
