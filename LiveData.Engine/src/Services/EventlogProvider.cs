using LiveData.Engine.Interfaces;
using LiveData.Engine.Models;
using Microsoft.Extensions.Hosting;
using Scada.Data.Models.EventLogDomain;
using Scada.Log;

namespace LiveData.Engine.Services;

/// <summary>
/// Polls the server for events after the last one seen, every RefreshIntervalMs, and raises
/// OnEventLogUpdated with each new batch. After FailureThreshold failures in a row it polls less
/// often, the wait doubling from DegradedMinMs up to DegradedMaxMs until a poll succeeds.
/// </summary>
internal class EventlogProvider(IWebInteraction webInteraction, LiveDataSettings settings, ILog log)
    : BackgroundService, IEventLogProvider
{
    public event EventHandler<EventLogUpdatedEventArgs> OnEventLogUpdated;

    public async Task<IReadOnlyList<EventLog>> QueryAsync(Guid lastId, CancellationToken ct = default) =>
        await webInteraction.ReadRecentAsync(lastId == Guid.Empty ? null : lastId);

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        Guid lastId = Guid.Empty;
        int failures = 0;

        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                var logs = await QueryAsync(lastId, stoppingToken);
                failures = 0;
                if (logs.Count > 0)
                {
                    lastId = logs[^1].EventId;
                    OnEventLogUpdated?.Invoke(this, new EventLogUpdatedEventArgs(lastId, logs));
                }
            }
            catch (Exception ex) when (!stoppingToken.IsCancellationRequested)
            {
                failures++;
                log.WriteError(ex, "Error reading recent events");
            }

            int delayMs = failures < settings.FailureThreshold
                ? settings.RefreshIntervalMs
                : (int)Math.Min(settings.DegradedMaxMs,
                    settings.DegradedMinMs * Math.Pow(2, failures - settings.FailureThreshold));
            await Task.Delay(delayMs, stoppingToken);
        }
    }
}
