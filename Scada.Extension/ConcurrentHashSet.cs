using System.Collections;
using System.Collections.Concurrent;

namespace Scada.Extension
{
    /// <summary>
    /// A set that threads may add to, remove from and enumerate at the same time; enumeration sees a
    /// moment's contents.
    /// </summary>
    public class ConcurrentHashSet<T> : IEnumerable<T>
    {
        private readonly ConcurrentDictionary<T, byte> items = new();

        public bool IsEmpty => items.IsEmpty;

        public bool Add(T item) => items.TryAdd(item, 0);

        public bool Remove(T item) => items.TryRemove(item, out _);

        public IEnumerator<T> GetEnumerator() => items.Keys.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
