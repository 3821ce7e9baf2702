using System.Collections.Concurrent;

namespace Scada.Web.Services
{
    /// <summary>
    /// One-time session store: each SID is accepted at most once and then removed. Entries live 30
    /// minutes from creation, and expired ones are swept lazily on calls rather than by a timer.
    /// </summary>
    public class OneTimeSessionStore
    {
        // 会话缓存，Key为Session ID，Value为会话创建时间
        private readonly ConcurrentDictionary<string, DateTime> _sessionCache;

        // 会话有效期：30分钟
        private readonly TimeSpan _sessionExpiration = TimeSpan.FromMinutes(30);

        // 清理过期会话的间隔：每5分钟清理一次
        private readonly TimeSpan _cleanupInterval = TimeSpan.FromMinutes(5);

        // 记录上次清理时间
        private DateTime _lastCleanupTime = DateTime.MinValue;

        public OneTimeSessionStore()
        {
            _sessionCache = new ConcurrentDictionary<string, DateTime>();
        }

        /// <summary>
        /// 添加会话
        /// </summary>
        /// <param name="sid"></param>
        public void AddSession(string sid)
        {
            // Any call may trigger the sweep, but it runs at most once per 5 minutes.
            CleanupExpiredSessions();
            // 添加新会话，记录创建时间
            _sessionCache[sid] = DateTime.UtcNow;
        }

        /// <summary>
        /// 检查SID是否存在且有效，并在检查后删除该会话
        /// </summary>
        /// <param name="sid"></param>
        public bool CheckAndRemoveSid(string sid)
        {
           // The expiry test below is still needed: between sweeps an entry can be up to about 5
           // minutes past its 30-minute lifetime.
           CleanupExpiredSessions();
            
            // 尝试获取会话创建时间
            if (_sessionCache.TryGetValue(sid, out DateTime creationTime))
            {
                // 检查会话是否过期
                if (DateTime.UtcNow - creationTime <= _sessionExpiration)
                {
                    // 会话有效，删除后返回true
                    // Only the check that removes the SID gets true, so a second check with the
                    // same SID returns false, also when both read the entry at the same moment.
                    return _sessionCache.TryRemove(sid, out _);
                }
                else
                {
                    // 会话已过期，删除并返回false
                    _sessionCache.TryRemove(sid, out _);
                }
            }
            
            // Unknown, expired and already-used SIDs all return false.
            return false;

        }

        #region 缓存失效
        /// <summary>
        /// 清理过期的会话
        /// </summary>
        private void CleanupExpiredSessions()
        {
            var now = DateTime.UtcNow;
            
            // 如果距离上次清理时间不足
            if (now - _lastCleanupTime < _cleanupInterval)
            {
                // With _lastCleanupTime starting at MinValue, the first call always sweeps.
                // Example: a call 3 minutes after a sweep returns here and the stale entries stay.
                return;
            }
 
            // The timestamp is set before the scan, so calls arriving during the scan skip a
            // second sweep.
            _lastCleanupTime = now;
            // Keys are collected first and removed afterwards, so the scan never removes from the
            // dictionary it is walking.
            var expiredSessions = new List<string>();

            // 遍历所有会话，找出已过期的
            foreach (var session in _sessionCache)
            {
                if (now - session.Value > _sessionExpiration)
                {
                    expiredSessions.Add(session.Key);
                }
            }

            // 删除过期会话
            foreach (var sid in expiredSessions)
            {
                _sessionCache.TryRemove(sid, out _);
            }

        }

        /// <summary>
        /// 获取当前活跃会话数量（仅用于调试或监控）
        /// </summary>
        public int ActiveSessionCount
        {
            get
            {
                // The count can still include entries that expired since the last sweep, up to 5
                // minutes old.
                CleanupExpiredSessions(); // 确保统计准确
                return _sessionCache.Count;
            }
        }

        #endregion
    }
}
