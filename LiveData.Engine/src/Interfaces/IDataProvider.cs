/*
 * Starts and stops data production per view id and raises OnDataUpdated for each update.
 */
using LiveData.Engine.Models;

namespace LiveData.Engine.Interfaces;

public interface IDataProvider : IDisposable
{
    void Start(string viewId);

    void Stop(string viewId);
    
    event EventHandler<DataUpdatedEventArgs>? OnDataUpdated;
}
