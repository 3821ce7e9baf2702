using LiveData.Engine.Interfaces;
using LiveData.Engine.Models;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using FluentScheduler;
using Scada;
using Scada.Data.Models;
using Scada.Log;
using Scada.Web.Records;
using Scada.Web.Services;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using Scada.Web.Plugins.PlgScheme.Code;

namespace LiveData.Engine;
#nullable disable
/// <summary>
/// Polls each started view on a schedule, keeps the last snapshot per view in the memory cache and
/// raises OnDataUpdated with both the full snapshot and the changes since the previous one.
/// </summary>
internal class DataProvider(IServiceProvider serviceProvider, LiveDataSettings settings, IMemoryCache cache, ChannelInfoCache cnlCache, ILog logger) : IDataProvider, IDisposable
{
    // Dictionary to store active tasks
    private readonly ConcurrentDictionary<string, bool> _activeTasks = new();
    //view cnls cache
    private readonly ConcurrentDictionary<string, ViewInfoCacheModel> _viewCnlCache = new();
    public event EventHandler<DataUpdatedEventArgs> OnDataUpdated;

    /// <summary>
    /// Method to refresh data and raise the event
    /// </summary>
    private void RefreshData(string viewId)
    {
        try
        {
            // Call the service method to get current data

            Dictionary<string, DataItem> currentData = GetCurrentData(viewId);
            var newDataMessage = new DataMessage { Data = currentData };

            // Get the last data from cache
            DataMessage lastDataMessage;
            // The previous snapshot must be read before the Set below overwrites it, or the diff
            // would compare the data with itself. Entries live for two refresh intervals, so after
            // a longer gap the next diff is the full data again.
            cache.TryGetValue($"LastData_{viewId}", out lastDataMessage);

            // Save the current data in cache
            cache.Set($"LastData_{viewId}", newDataMessage, TimeSpan.FromMilliseconds(settings.RefreshIntervalMs * 2));

            // Create a diff message containing only changed data
            DataMessage diffMessage = CreateDiffMessage(newDataMessage, lastDataMessage);

            // Raise the event with both full and diff messages
            OnDataUpdated?.Invoke(this, new DataUpdatedEventArgs(viewId, newDataMessage, diffMessage, lastDataMessage?.Id ?? Guid.Empty));
        }
        catch (Exception ex)
        {
            // Errors are logged and swallowed, so a failed refresh sends nothing and the next
            // scheduled run tries again.
            logger.WriteError(ex, $"Error refreshing data for view {viewId}: {ex.Message}");
        }
    }

    public ViewInfoCacheModel GetViewCnls(string viewId)
    {
        // Channel lists are built once per view and kept for the provider's lifetime, so later
        // changes to a view's channels are not picked up.
        return _viewCnlCache.GetOrAdd(viewId, s =>
        {
            using var scope = serviceProvider.CreateScope();
            var viewLoader = scope.ServiceProvider.GetRequiredService<IViewLoader>();
            // A non-numeric view id throws here; when called from RefreshData this ends up in its
            // catch.
            int viewNumber = int.Parse(s);
            viewLoader.GetView<NewSchemeView>(viewNumber, true, out var newSchemeView, out var message);
            // Each listed number pulls in the channel with that Number and every channel whose
            // StartNumber equals it. For example, [10] with channels 10, 11 and 12 all starting at
            // 10 gives [10, 11, 12], sorted and without duplicates.
            ReadOnlyCollection<ChannelInfo> resultQuery = newSchemeView.CnlNumList.ToArray().SelectMany(x => cnlCache.Channels.Values.Where(c => c.Number == x || c.StartNumber == x))
                                .OrderBy(x => x.Number)
                                .DistinctBy(x => x.Number)
                                .ToList()
                                .AsReadOnly();
            // Every matched number is requested from the server, string sub-channels included, so
            // the data array lines up position by position with this array.
            int[] query = resultQuery.Select(x => x.Number).ToArray();

            // String sub-channels are left out of the lookup, so MergeData makes no item for them,
            // though they still take up positions in the data array.
            ReadOnlyDictionary<int, ChannelInfo> cnls = resultQuery
                .Where(x => !x.IsSubChannelInString)
                .DistinctBy(x => x.Number)
                .ToDictionary(x => x.Number, x => x)
                .AsReadOnly();
            return new ViewInfoCacheModel(query, cnls);
        });
    }
    private Dictionary<string, DataItem> GetCurrentData(string viewId)
    {
        using var scope = serviceProvider.CreateScope();
        var clientAccessor = scope.ServiceProvider.GetRequiredService<IClientAccessor>();
        var cache = GetViewCnls(viewId);
        CnlData[] trueData = [];
        // A cached list id lets the server resolve the channel list itself. The server can reset
        // the id to zero or less, and then the block below requests the channels by number and
        // stores the new id.
        if (cache.CnlsId > 0)
        {
            var cnlsId = cache.CnlsId;
            trueData = clientAccessor.ScadaClient.GetCurrentData(ref cnlsId);
            cache.CnlsId = cnlsId;
        }
        if (cache.CnlsId <= 0)
        {
            trueData = clientAccessor.ScadaClient.GetCurrentData(cache.DataPoint, true, out var cnlsId);
            cache.CnlsId = cnlsId;
        }
        return MergeData(cache.DataPoint, trueData, cache.Cnls);
    }

    /// <summary>
    /// data[i] belongs to query[i]. Converters get the whole array and the index because array and
    /// string values read DataLength elements from there. A length mismatch gives an empty result,
    /// which makes the diff empty too.
    /// </summary>
    private Dictionary<string, DataItem> MergeData(int[] query, CnlData[] data, IReadOnlyDictionary<int, ChannelInfo> cnls)
    {
        Dictionary<string, DataItem> dataItems = [];
        if (query.Length != data.Length)
        {
            return dataItems;
        }
        for (int i = 0; i < query.Length; i++)
        {
            var cnlData = data[i];
            var cnl = query[i];
            if (cnls.TryGetValue(cnl, out var channel))
            {
                DataItem item = new()
                {
                    Value = channel.DataType switch
                    {
                        1 when channel.IsNumericArray => CnlDataConverter.GetInt64Array(data, i, channel.DataLength),
                        1 => CnlDataConverter.GetInt64(data, i),
                        2 => CnlDataConverter.GetAscii(data, i, channel.DataLength),
                        3 => CnlDataConverter.GetUnicode(data, i, channel.DataLength),
                        _ when channel.IsNumericArray => CnlDataConverter.GetDoubleArray(data, i, channel.DataLength),
                        _ => CnlDataConverter.GetDouble(data, i)
                    },
                    State = cnlData.Stat
                };
                // Keys are channel numbers as strings.
                dataItems[cnl.ToString()] = item;
            }

        }
        return dataItems;
    }

    /// <summary>
    /// Method to create a diff message containing only changed data
    /// </summary>
    private DataMessage CreateDiffMessage(DataMessage currentData, DataMessage lastData)
    {
        // The first refresh, or one after the cached snapshot expired, sends the full data.
        if (lastData == null)
        {
            // If there's no previous data, send everything
            return currentData;
        }

        var diffMessage = new DataMessage();

        // Compare each cnl in current data with last data
        foreach (var currentKeyValue in currentData.Data)
        {
            if (lastData.Data.ContainsKey(currentKeyValue.Key))
            {
                var lastValue = lastData.Data[currentKeyValue.Key];
                var currentValue = currentKeyValue.Value.Value;
                bool hasValueChanged = !AreValuesEqual(currentValue, lastValue.Value);
                bool hasStateChanged = currentKeyValue.Value.State != lastValue.State;

                // If value or state has changed, add to diff message
                if (hasValueChanged || hasStateChanged)
                {
                    diffMessage.Data[currentKeyValue.Key] = currentKeyValue.Value;
                }
            }
            else
            {
                // New cnl that wasn't in previous data
                diffMessage.Data[currentKeyValue.Key] = currentKeyValue.Value;
            }
        }

        return diffMessage;
    }

    /// <summary>
    /// Compares two values taking floating point precision into account
    /// </summary>
    private bool AreValuesEqual(object currentValue, object lastValue)
    {
        // If values are null
        if (currentValue == null && lastValue == null)
            return true;

        // If one value is null and the other isn't
        if (currentValue == null || lastValue == null)
            return false;

        // For string values
        if (currentValue is string currentStr && lastValue is string lastStr)
            return currentStr == lastStr;

        // For integer values
        if (currentValue is int currentInt && lastValue is int lastInt)
            return currentInt == lastInt;

        // For floating point values, use precision tolerance
        if (currentValue is double currentDouble && lastValue is double lastDouble)
        {
            // The tolerance is absolute, so 1.0 and 1.0000000001 count as equal and are not sent.
            // Arrays and long values fall through to Equals at the end, and arrays compare by
            // reference there.
            return Math.Abs(currentDouble - lastDouble) < 1e-9; // Very small tolerance for double precision
        }

        // For floating point values (float), use precision tolerance
        if (currentValue is float currentFloat && lastValue is float lastFloat)
        {
            return Math.Abs(currentFloat - lastFloat) < 1e-9; // Very small tolerance for float precision
        }

        // For other types, use the Equals method
        return currentValue.Equals(lastValue);
    }

    /// <summary>
    /// Method to start a new data refresh task
    /// </summary>
    public void Start(string viewId)
    {
        // Check if there's already an active task
        if (_activeTasks.ContainsKey(viewId))
        {
            // If there's already an active task, don't create a new one
            return;
        }

        // This flag keeps a second job for the same view from being scheduled; Stop clears it.
        _activeTasks[viewId] = true;
        // The job runs at once and then every RefreshIntervalMs. Its name must match the one Stop
        // removes.
        JobManager.AddJob(() =>
        {
            // Refresh data
            RefreshData(viewId);
        }, (schedule) =>
        {
            // Configure job schedule
            schedule
                .WithName($"Refresh_{viewId}")
                .ToRunNow()
                .AndEvery(settings.RefreshIntervalMs).Milliseconds();
        });
    }

    /// <summary>
    /// Method to stop data refresh
    /// </summary>
    public void Stop(string viewId)
    {
        _activeTasks.TryRemove(viewId, out _);
        JobManager.RemoveJob($"Refresh_{viewId}");
    }

    /// <summary>
    /// Method for resource cleanup
    /// </summary>
    public void Dispose()
    {
        try
        {
            //  Stop all jobs
            cache.Dispose();
            // This removes every scheduled job, not only those started by this provider.
            JobManager.RemoveAllJobs();


        }
        catch (Exception ex)
        {
            logger.WriteError(ex, "Error on Dispose");
        }
    }
}
