/*
 * Keeps values in a thread-safe dictionary, each with its own expiry time in UTC; the timeout is
 * five minutes unless one is given. Expired entries are not removed by themselves: a read that
 * finds one removes it, and CleanupExpired removes the rest when called.
 */
using System.Collections.Concurrent;

namespace ExtWebView2.Common.Extensions;

public class TimedCache<TKey, TValue>
{
    private readonly ConcurrentDictionary<TKey, CacheItem> _cache = new();
    private readonly TimeSpan _defaultTimeout;

    public TimedCache(TimeSpan? defaultTimeout = null)
    {
        _defaultTimeout = defaultTimeout ?? TimeSpan.FromMinutes(5);
    }

    public void Set(TKey key, TValue value)
    {
        Set(key, value, _defaultTimeout);
    }

    public void Set(TKey key, TValue value, TimeSpan expireIn)
    {
        // Setting an existing key replaces its item and restarts its expiry from now.
        _cache[key] = new CacheItem
        {
            Value = value,
            ExpireAt = DateTime.UtcNow + expireIn
        };
    }

    public bool TryGet(TKey key, out TValue? value)
    {
        value = default;

        if (_cache.TryGetValue(key, out var item))
        {
            // An entry still counts as live at the exact instant it expires.
            if (item.ExpireAt >= DateTime.UtcNow)
            {
                value = item.Value;
                return true;
            }
            else
            {
                // This removes the entry only if the key still maps to this very item, so a fresh
                // value that another thread set in between is kept.
                _cache.TryRemove(new KeyValuePair<TKey, CacheItem>(key, item)); // 过期则移除
            }
        }

        return false;
    }

    public bool Remove(TKey key)
    {
        return _cache.TryRemove(key, out _);
    }

    public void CleanupExpired()
    {
        var now = DateTime.UtcNow;
        foreach (var kvp in _cache)
        {
            if (kvp.Value.ExpireAt < now)
            {
                _cache.TryRemove(kvp);
            }
        }
    }

    /// <summary>
    /// Includes expired entries that have not been removed yet.
    /// </summary>
    public int Count => _cache.Count;

    private class CacheItem
    {
        public TValue Value { get; init; }
        public DateTime ExpireAt { get; init; }
    }
}
