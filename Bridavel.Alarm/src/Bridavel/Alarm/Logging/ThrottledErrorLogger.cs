using System;
using System.Collections.Concurrent;
using System.Threading;
using Scada.Log;

namespace Bridavel.Alarm.Logging
{
    /// <summary>
    /// Circuit breaker for repeated errors per (trigger id + failure context + exception signature). Logs once each
    /// time an issue occurs, then drops to one per minute; once the threshold is crossed, one log per minute per
    /// window regardless of repeats. The next occurrence after the window resumes logging on the next error and
    /// appends the suppressed-events note. Call <see cref="Cleanup"/> periodically (e.g. every 5 minutes) to drop
    /// trigger ids that have been silent longer than <c>idle</c>.
    /// </summary>
    public sealed class ThrottledErrorLogger
    {
        private readonly TimeSpan _window;
        private readonly int _threshold;
        private readonly ILog _log;
        private readonly string _category;
        private readonly ConcurrentDictionary<string, Bucket> _buckets =
            new ConcurrentDictionary<string, Bucket>();

        /// <summary>
        /// Creates one circuit-breaker logger for a task or grpc; share a single instance within that scope and call
        /// <see cref="Cleanup"/> periodically.
        /// </summary>
        /// <param name="log">ILog target</param>
        /// <param name="window">For each more than the threshold, every n time emits(Default is 1 minute).</param>
        /// <param name="threshold">No more than n consecutive times within the window - normal output (Default is 100).</param>
        /// <param name="category">Log type prefix(e.g. "TaskHandle" or "GrpcStream"); default null = no prefix.</param>
        public ThrottledErrorLogger(ILog log, TimeSpan? window = null, int threshold = 100,
            string category = null)
        {
            _log = log ?? throw new ArgumentNullException(nameof(log));
            _window = window ?? TimeSpan.FromMinutes(1);
            _threshold = threshold > 0 ? threshold : 100;
            // A trailing space is appended so the prefix joins the message directly.
            _category = string.IsNullOrWhiteSpace(category) ? string.Empty : category.Trim() + " ";
        }

        public void Log(Exception ex, string triggerId, string context)
        {
            if (ex == null) { return; }

            string trigger = string.IsNullOrWhiteSpace(triggerId) ? "unknown-trigger" : triggerId;
            string id = ShortId(trigger);
            string exType = ex.GetType().FullName ?? "Exception";
            string exMsg = ex.Message ?? string.Empty;
            // The message text is part of the key, so errors whose message embeds a changing value
            // each get their own bucket.
            string key = $"{trigger}|{context}|{exType}|{exMsg}";

            // GetOrAdd can run the factory twice under contention, but only one bucket is stored
            // and returned.
            Bucket bucket = _buckets.GetOrAdd(key, _ => new Bucket());
            long suppressedSnapshot = 0;
            bool shouldLog;

            lock (bucket.Gate)
            {
                DateTime now = DateTime.UtcNow;
                // A default timestamp means this bucket has never logged.
                bool isFirst = bucket.LastLogUtc == default;
                long cur = Interlocked.Read(ref bucket.Suppressed);
                // Logs on first sight, after the window elapses, or when this call would bring the
                // suppressed count to the threshold. With threshold 100, a burst logs once,
                // suppresses 99 calls, then logs again.
                shouldLog = isFirst || (now - bucket.LastLogUtc) >= _window || ((cur + 1) >= _threshold);
                if (shouldLog)
                {
                    suppressedSnapshot = cur;
                    bucket.LastLogUtc = now;
                    // The count restarts at each emitted log, so the suffix reports only what was
                    // hidden since the previous one.
                    Interlocked.Exchange(ref bucket.Suppressed, 0);
                }
                else
                {
                    Interlocked.Increment(ref bucket.Suppressed);
                }
            }

            if (shouldLog)
            {
                // Whole minutes are truncated, so a 30-second window reports "0 minute".
                int minutes = (int)_window.TotalMinutes;
                string suffix = suppressedSnapshot > 0
                    ? $" (suppressed {suppressedSnapshot} times in the last {minutes} minute{(minutes > 1 ? "s" : "")})"
                    : string.Empty;
                _log.Error($"{_category}Failed while {context} (trigger={id}): {exMsg}{suffix}", ex);
            }
        }

        /// <summary>
        /// Drops buckets whose last log was longer than <paramref name="idle"/> ago and that have no pending suppressed count.
        /// Call from a maintenance timer to keep the internal cache bounded.
        /// </summary>
        /// <returns>Removed bucket count.</returns>
        public int Cleanup(TimeSpan idle)
        {
            DateTime now = DateTime.UtcNow;
            int removed = 0;
            foreach (var kv in _buckets)
            {
                string key = kv.Key;
                Bucket bucket = kv.Value;
                // Skips buckets that have not yet logged, whose timestamp is still default.
                if (bucket.LastLogUtc == default) { continue; }
                if (now - bucket.LastLogUtc < idle) { continue; }
                // Buckets with pending suppressed events stay, so that count is not lost before
                // the next log reports it.
                if (Interlocked.Read(ref bucket.Suppressed) > 0L) { continue; }
                // An error arriving between these checks and TryRemove can land in a bucket that
                // is about to be removed.
                if (_buckets.TryRemove(key, out _)) { removed++; }
            }
            return removed;
        }

        private static string ShortId(string s)
        {
            // Only the last 8 characters of the trigger id appear in the message; the full id is
            // still used in the key.
            if (s.Length <= 8) { return s; }
            int len = s.Length;
            int start = len - 8;
            return s.Substring(start, len - start);
        }

        private sealed class Bucket
        {
            /// <summary>
            /// A plain field so it can be passed by ref to Interlocked.
            /// </summary>
            public long Suppressed;
            public DateTime LastLogUtc;
            public readonly object Gate = new object();
        }
    }
}
