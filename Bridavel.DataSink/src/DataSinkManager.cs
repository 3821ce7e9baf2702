/*
 * Sends each batch of channel data to every ICurrentDataSink that the container resolves, on each
 * call. Failures in resolving or in starting a sink are logged and skipped.
 */
using Autofac;
using Scada.Log;
using Scada.Server.Models;
using Scada.Server.Interfaces;

namespace Bridavel.DataSink;

public class DataSinkManager
{
    private readonly IComponentContext _context;
    private readonly ILog _log;

    public DataSinkManager(IComponentContext context, ILog log)
    {
        _context = context;
        _log = log;
    }

    public Task WriteAsync(List<CnlDataItem> batch, DateTime sliceTimestamp)
    {
        var tasks = new List<Task>();

        foreach (var sink in SafeResolveAll())
        {
            try
            {
                // A sink that throws before returning its task is logged and skipped, but a task
                // that faults later still faults the combined task.
                tasks.Add(sink.WriteAsync(batch, sliceTimestamp));
            }
            catch (Exception ex)
            {
                _log.WriteError($"Sink execution error: {sink.GetType().Name} - {ex}");
            }
        }

        // With no sinks, this is an already completed task.
        return Task.WhenAll(tasks);
    }

    public IEnumerable<ICurrentDataSink> SafeResolveAll()
    {
        try
        {
            return _context.Resolve<IEnumerable<ICurrentDataSink>>();
        }
        catch (Exception ex)
        {
            _log.WriteError($"Failed to resolve ICurrentDataSink list: {ex}");
            // A failed resolve makes the write a no-op instead of throwing.
            return Enumerable.Empty<ICurrentDataSink>();
        }
    }
}
