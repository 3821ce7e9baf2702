using System;

namespace QualeNia.Aop.LoadingAOP;

/// <summary>
/// Starts a busy session that ends by EndSession or after the timeout, default 30000 ms.
/// </summary>
public interface ILoadingManager
{
    Guid StartSession(
        string message,
        int timeoutMilliseconds = 30000,
        int? minDurationMilliseconds = null);

    void EndSession(Guid id);

    bool IsBusy { get; }
    string BusyMessage { get; }
}
