/*
 * Wraps a marked method in a loading session through the shared static LoadingManager: OnEntry
 * starts a session and keeps its id, and OnExit or OnException ends that session. The session
 * message is built once from the declaring type's full name and the method name, then reused. If
 * LoadingManager is set to null, no session starts and nothing is ended.
 */
using Rougamo;
using Rougamo.Context;
using System.Reflection;
using QualeNia.Aop.LoadingAOP;
using SelroTor.ViewModels.AOP.LoadingAOP; // 需要添加这个using来访问LoadingManager

namespace QualeNia.AOP.LoadingAOP;

/// <summary>
/// 用于显示加载状态的AOP属性
/// 使用方法：在需要显示加载的方法上应用此属性
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class LoadingAttribute : MoAttribute
{
    public static ILoadingManager? LoadingManager { get; set; } = new LoadingManager();

    private readonly int _timeoutMilliseconds;
    private readonly int _minDurationMilliseconds;
    private Guid? _sessionId;
    private string _message = "";

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="timeoutSeconds">超时时间（秒），默认30秒</param>
    public LoadingAttribute(int timeoutSeconds = 30)
    {
        // Converts seconds to milliseconds, so the default 30 becomes 30000; this overload never
        // sets a minimum display time.
        _timeoutMilliseconds = timeoutSeconds * 1000;
        _minDurationMilliseconds = 0;
    }

    /// <summary>
    /// 构造函数 - 使用毫秒级精度
    /// </summary>
    /// <param name="timeoutMilliseconds">超时时间（毫秒）</param>
    /// <param name="minDurationMilliseconds">最小显示时间（毫秒）</param>
    public LoadingAttribute(int timeoutMilliseconds, int minDurationMilliseconds)
    {
        _timeoutMilliseconds = timeoutMilliseconds;
        _minDurationMilliseconds = minDurationMilliseconds;
    }

    /// <summary>
    /// 方法执行前开始加载会话
    /// </summary>
    public override void OnEntry(MethodContext context)
    {
        // 尝试获取描述信息
        if (string.IsNullOrWhiteSpace(this._message))
        {
            MethodBase? methodBase = context.Method;
            this._message = $"{methodBase.DeclaringType?.FullName}.{methodBase.Name}";
        }
        // When LoadingManager is null this stores null, which makes both exit handlers skip
        // EndSession.
        this._sessionId = LoadingManager?.StartSession(this._message, _timeoutMilliseconds, _minDurationMilliseconds);
    }

    /// <summary>
    /// 方法执行完成后结束加载会话
    /// </summary>
    public override void OnExit(MethodContext context)
    {
        // Ends only a session that OnEntry actually started.
        if (this._sessionId.HasValue)
        {
            LoadingManager?.EndSession(this._sessionId.Value);
        }
    }

    /// <summary>
    /// 方法执行异常时也要结束加载会话
    /// </summary>
    public override void OnException(MethodContext context)
    {
        if (this._sessionId.HasValue)
        {
            LoadingManager?.EndSession(this._sessionId.Value);
        }
    }
}
