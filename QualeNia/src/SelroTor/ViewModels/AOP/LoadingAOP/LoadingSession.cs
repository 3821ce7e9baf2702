/*
 * Holds one loading session's message and UTC times. The Id is generated once at construction, and
 * LoadingManager removes the session once ExpireAt passes, with MinVisibleUntil able to delay
 * that.
 */
using System;

namespace SelroTor.ViewModels.AOP.LoadingAOP
{
    public class LoadingSession
    {
        public Guid Id { get; } = Guid.NewGuid();
        public string Message { get; set; } = string.Empty;

        /// <summary>
        /// 开始时间，（协同世界时，UTCTime）
        /// </summary>
        public DateTime CreatedAt { get; set; }
        /// <summary>
        /// 预计过期时间，（协同世界时，UTCTime）
        /// </summary>
        public DateTime ExpireAt { get; set; }

        /// <summary>
        /// 最小可见时间（协同世界时，UTCTime；为空时，不强制要求可见时间）
        /// </summary>
        public DateTime? MinVisibleUntil { get; set; }
    }
}
