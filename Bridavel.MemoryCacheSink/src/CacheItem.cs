/*
 * Pairs one channel sample with the slice timestamp it was written under, as stored in each
 * channel's buffer.
 */
using Scada.Data.Models;
using System;

namespace Bridavel.MemoryCacheSink
{
    public class CacheItem
    {
        public CnlData Data { get; }
        public DateTime Timestamp { get; }

        public CacheItem(CnlData data, DateTime timestamp)
        {
            Data = data;
            Timestamp = timestamp;
        }
    }
}
