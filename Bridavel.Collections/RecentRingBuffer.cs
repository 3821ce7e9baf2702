namespace Bridavel.Collections
{
    /// <summary>
    /// Keeps the last <c>capacity</c> items in the order they were appended, so that pollers can
    /// read what came after the last item they saw, named by its key. Safe for concurrent use.
    /// </summary>
    public class RecentRingBuffer<T, K> where K : struct
    {
        private readonly Func<T, K> keySelector;
        private readonly T[] items;
        private readonly bool includeCursor;
        private readonly object sync = new();
        private int next;
        private int count;

        /// <param name="keySelector">Gets an item's key, read when the buffer is searched.</param>
        /// <param name="capacity">Number of items kept; appending to a full buffer drops the oldest.</param>
        /// <param name="includeCursor">Whether a read after a found cursor also returns the cursor's own item.</param>
        public RecentRingBuffer(Func<T, K> keySelector, int capacity, bool includeCursor)
        {
            if (capacity < 1)
                throw new ArgumentOutOfRangeException(nameof(capacity));
            this.keySelector = keySelector ?? throw new ArgumentNullException(nameof(keySelector));
            items = new T[capacity];
            this.includeCursor = includeCursor;
        }

        public void Append(T item)
        {
            lock (sync)
            {
                items[next] = item;
                next = (next + 1) % items.Length;
                if (count < items.Length)
                    count++;
            }
        }

        /// <summary>
        /// Gets up to max items, oldest first, appended after the item whose key is cursor. When the
        /// cursor is null or no longer in the buffer, gets the newest max items and tells that the
        /// read is initial.
        /// </summary>
        public (IReadOnlyList<T> Items, bool IsInitial) ReadSince(K? cursor, int max)
        {
            lock (sync)
            {
                int start = -1;
                if (cursor.HasValue)
                {
                    // Searched from the newest, where a poller's cursor usually is.
                    for (int i = count - 1; i >= 0; i--)
                    {
                        if (EqualityComparer<K>.Default.Equals(keySelector(At(i)), cursor.Value))
                        {
                            start = includeCursor ? i : i + 1;
                            break;
                        }
                    }
                }

                bool isInitial = start < 0;
                int take = Math.Max(0, Math.Min(max, count - (isInitial ? 0 : start)));
                if (isInitial)
                    start = count - take;
                var result = new List<T>(take);
                for (int i = start; i < start + take; i++)
                    result.Add(At(i));
                return (result, isInitial);
            }
        }

        /// <summary>
        /// Gets the i-th kept item counted from the oldest.
        /// </summary>
        private T At(int i) => items[(next - count + i + items.Length) % items.Length];
    }
}
