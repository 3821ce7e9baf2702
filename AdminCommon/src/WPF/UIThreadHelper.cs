/*
 * Keeps one UI Dispatcher and runs actions or functions on its thread. The delegate runs directly
 * when the caller is already on that thread; otherwise it is queued at Normal priority and
 * awaited. Initialize must be called before either RunOnUIThreadAsync overload, or both throw.
 */
namespace Scada.Admin.WPF;

/// <summary>
/// 提供一个静态类来简化在UI线程上执行同步操作的过程。
/// </summary>
public static class UIThreadHelper
{
    /// <summary>
    /// Set only by Initialize, and a later call replaces the stored dispatcher.
    /// </summary>
    private static System.Windows.Threading.Dispatcher _uiDispatcher;

    /// <summary>
    /// 通过存储UI线程的调度器引用来初始化UIThreadHelper。
    /// 这通常在应用程序的主窗口加载时调用。
    /// </summary>
    public static void Initialize(System.Windows.Threading.Dispatcher dispatcher)
    {
        _uiDispatcher = dispatcher;
    }

    /// <summary>
    /// 异步地在UI线程上执行一个操作。
    /// </summary>
    /// <param name="action">要在UI线程上执行的操作。</param>
    public static async Task RunOnUIThreadAsync(Action action)
    {
        if (_uiDispatcher == null)
            throw new InvalidOperationException("UI Dispatcher 尚未初始化。请调用 UIThreadHelper.Initialize() 进行初始化。");

        // On the UI thread the action runs synchronously, so the returned task is already
        // complete, and any exception is carried by that task.
        if (_uiDispatcher.CheckAccess())
            action();
        else
            await _uiDispatcher.InvokeAsync(() => action(), System.Windows.Threading.DispatcherPriority.Normal);
    }

    /// <summary>
    /// 异步地在UI线程上执行一个函数并获取其结果。
    /// </summary>
    /// <typeparam name="TResult">函数返回结果的类型。</typeparam>
    /// <param name="func">要在UI线程上执行的函数。</param>
    /// <returns>函数的结果。</returns>
    public static async Task<TResult> RunOnUIThreadAsync<TResult>(Func<TResult> func)
    {
        if (_uiDispatcher == null)
            throw new InvalidOperationException("UI Dispatcher 尚未初始化。请调用 UIThreadHelper.Initialize() 进行初始化。");

        // When called off the UI thread, awaiting InvokeAsync gives back the function's value
        // after the dispatcher has run it.
        if (_uiDispatcher.CheckAccess())
            return func();
        else
            return await _uiDispatcher.InvokeAsync(() => func(), System.Windows.Threading.DispatcherPriority.Normal);
    }
}
