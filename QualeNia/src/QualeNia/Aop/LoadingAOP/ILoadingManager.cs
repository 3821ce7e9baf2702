using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace QualeNia.Aop.LoadingAOP
{
    /// <summary>
    /// Several callers can share one busy indicator. Each StartSession returns an id for
    /// EndSession, and a session also ends after its timeout (default 30000 ms).
    /// </summary>
    public interface ILoadingManager
    {
        /// <summary>
        /// 是否处于忙状态
        /// </summary>
        bool IsBusy { get; set; }

        /// <summary>
        /// 忙消息
        /// </summary>
        string BusyMessage { get; set; }

        /// <summary>
        /// 激活加载画面
        /// </summary>
        /// <param name="message">加载消息</param>
        /// <param name="timeoutMilliseconds">超时时间（单位：毫秒）</param>
        /// <param name="minDurationMilliseconds">最小可见时间（单位：毫秒；为空时不限制）</param>
        /// <returns>会话ID（GUID）</returns>
        Guid StartSession(string message, int timeoutMilliseconds = 30000, int? minDurationMilliseconds = null);

        /// <summary>
        /// 结束加载画面
        /// </summary>
        void EndSession(Guid id);
    }
}
