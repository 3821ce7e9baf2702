/*
 * Settings for MemoryCacheSink: on/off, retention seconds, late-sample handling and which extra
 * payload types are cached.
 */
namespace Bridavel.MemoryCacheSink
{
    public class MemoryCacheSinkOptions
    {
        public bool Enable { get; set; }
        /// <summary>
        /// Used both to expire entries on write and to filter them on every read.
        /// </summary>
        public int CacheDurationSeconds { get; set; }
        public LateDataPolicy LateDataPolicy { get; set; } = LateDataPolicy.Discard;
        public bool CacheString { get; set; }
        public bool CacheStrucht { get; set; }
    }
}
