/*
 * Buffers channel values as InfluxDB points and writes them in batches. WriteAsync thins each
 * channel to at most one point per SampleIntervalMs and enqueues the rest. FlushAsync, called by
 * the scheduled job, takes due retries first and then new points up to BatchSize.
 * WriteBatchWithRetryAsync sends one request per slice timestamp and requeues failed points with a
 * fixed delay until MaxRetryCount is exceeded. A semaphore keeps flushes from overlapping, and
 * Dispose blocks new writes and drains both queues.
 */
using InfluxData.Net.Common.Infrastructure;
using InfluxData.Net.InfluxDb;
using InfluxData.Net.InfluxDb.Models;
using Scada.Extension;
using Scada.Server.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Bridavel.InfluxDBSink.Infrastructure;

namespace Bridavel.InfluxDBSink.Services
{
    internal class WriteService : IDisposable
    {
        /// <summary>
        /// Slice timestamp of the last point queued per channel, used for the sample-interval
        /// throttle.
        /// </summary>
        readonly ConcurrentDictionary<string, DateTime> _lastWriteTime = new();
        readonly InfluxDBSinkOptions _options;
        readonly InfluxDbClient _influxDbClient;
        private volatile bool _disposed;

        private readonly ConcurrentQueue<DataWithRetry> _queue = new();
        private readonly ConcurrentQueue<DataWithRetry> _retryQueue = new();
        private readonly SemaphoreSlim _writeLock = new(1, 1);
        private readonly int _retryDelayMs;

        /// <summary>
        /// RetryCount counts failed write attempts; NextRetryTime is UTC and stays at MinValue
        /// until the first failure.
        /// </summary>
        private class DataWithRetry
        {
            public Point Point { get; }
            public DateTime SliceTimestamp { get; }
            public int RetryCount { get; set; }
            public DateTime NextRetryTime { get; set; } = DateTime.MinValue;

            public DataWithRetry(Point point, DateTime sliceTimestamp)
            {
                Point = point;
                SliceTimestamp = sliceTimestamp;
                RetryCount = 0;
            }
        }

        public WriteService(        
            InfluxDBSinkOptions options, InfluxDbClient client)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
            _influxDbClient = client;
            _retryDelayMs = _options.RetryIntervalMs > 0 ? _options.RetryIntervalMs : 1000; // 默认1秒基础重试间隔
        }

        public Task WriteAsync(List<CnlDataItem> batch, DateTime sliceTimestamp)
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(WriteService));

            if (batch == null || batch.Count == 0)
                return Task.CompletedTask;

            var newData = new List<DataWithRetry>(batch.Count);

            foreach (var item in batch)
            {
                string cnlNum = item.CnlNum;
                int interval = _options.SampleIntervalMs;

                bool needWrite = true;
                // Example: with SampleIntervalMs 1000 and a last slice at 10:00:00.000, a slice at
                // 10:00:00.600 is skipped and one at 10:00:01.000 is queued; a slice older than
                // the last one gives a negative difference and is skipped for any positive
                // interval.
                if (_lastWriteTime.TryGetValue(cnlNum, out var lastTime))
                {
                    if ((sliceTimestamp - lastTime).TotalMilliseconds < interval)
                    {
                        needWrite = false;
                    }
                }

                if (needWrite)
                {
                    if (TryToPoint(item, sliceTimestamp, out var point))
                    {
                        newData.Add(new DataWithRetry(point, sliceTimestamp));
                        // The time is recorded only for a point that converted, so an
                        // unconvertible value does not hold back the channel.
                        _lastWriteTime[cnlNum] = sliceTimestamp;
                    }
                }
            }

            foreach (var data in newData)
            {
                _queue.Enqueue(data);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// 尝试将数据写入 InfluxDB
        /// </summary>
        public async Task FlushAsync()
        {
            // A zero timeout makes an overlapping tick return at once instead of waiting behind a
            // slow write.
            if (!await _writeLock.WaitAsync(0)) return;

            try
            {
                if (_queue.IsEmpty && _retryQueue.IsEmpty) return;

                var batch = new List<DataWithRetry>(_options.BatchSize);
                var now = DateTime.UtcNow;
                
                var delayedRetries = new List<DataWithRetry>();
                // Retries not yet due are set aside and put back after the loop, since
                // re-enqueuing them inside it would let TryDequeue return them again; they do not
                // count toward BatchSize, so the whole retry queue may be scanned.
                while (batch.Count < _options.BatchSize && _retryQueue.TryDequeue(out var retryItem))
                {
                    if (retryItem.NextRetryTime > now)
                    {
                        // 还没到重试时间，先放回去
                        delayedRetries.Add(retryItem);
                    }
                    else
                    {
                        batch.Add(retryItem);
                    }
                }
                
                foreach (var delayed in delayedRetries)
                {
                    _retryQueue.Enqueue(delayed);
                }

                // Example: BatchSize 100, 30 due retries and 500 new points give a batch of 30
                // retries plus 70 new points; the other 430 wait for later ticks.
                while (batch.Count < _options.BatchSize && _queue.TryDequeue(out var item))
                {
                    batch.Add(item);
                }

                if (batch.Count > 0)
                {
                    await WriteBatchWithRetryAsync(batch);
                }
            }
            finally
            {
                _writeLock.Release();
            }
        }

        /// <summary>
        /// 将一批数据按照时间戳分组写入 InfluxDB，并处理失败重试
        /// </summary>
        private async Task WriteBatchWithRetryAsync(List<DataWithRetry> batch)
        {
            // Points with the same slice timestamp go in one request, so one failed request
            // affects only that slice.
            var grouped = batch.GroupBy(x => x.SliceTimestamp);

            foreach (var group in grouped)
            {
                var points = group.Select(x => x.Point).ToList();
                
                bool isSuccess = false;
                try 
                {
                    var result = await _influxDbClient.Client.WriteAsync(
                        points, 
                        _options.DbName, 
                        precision: "ms"
                    );
                    // A null result, Success false and a thrown exception are all treated as a
                    // failed write.
                    isSuccess = result != null && result.Success == true;
                }
                catch (Exception)
                {
                    isSuccess = false;
                }
                
                if (!isSuccess)
                {
                    var nextRetryTimeUtc = DateTime.UtcNow;
                    foreach (var item in group)
                    {
                        item.RetryCount++;
                        // Example: MaxRetryCount 3 allows the first attempt plus three retries,
                        // and after the fourth failure the point is dropped; every retry waits the
                        // same delay after its failure.
                        if (item.RetryCount <= _options.MaxRetryCount)
                        {
                            item.NextRetryTime = nextRetryTimeUtc.AddMilliseconds(_retryDelayMs);
                            
                            _retryQueue.Enqueue(item);
                        }
                    }
                }
            }
        }

        private bool TryToPoint(CnlDataItem item, DateTime sliceTimestamp, out Point point)
        {
            point = null;
            var fields = new Dictionary<string, object>();
            var measurementName = "default";

            // Numbers go to "Numeric", and text goes to "Text" only when SaveTextData is set; both
            // use field Val and are tagged with the channel, and anything else returns false.
            if (item.Data.TryGetNumber(out var number))
            {
                fields["Val"] = number;
                measurementName = "Numeric";
            }
            else if (_options.SaveTextData && item.Data.TryGetString(out var text))
            {
                fields["Val"] = text;
                measurementName = "Text";
            }
            else
            {
                return false; // 跳过无法转换的数据
            }

            // The timestamp is converted to UTC for the point, while the throttle compares the raw
            // slice values.
            point = new Point()
            {
                Name = measurementName,
                Fields = fields,
                Tags = new Dictionary<string, object> {
                    { "Cnl", item.CnlNum }
                },
                Timestamp = sliceTimestamp.ToUniversalTime()
            };

            return true;
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                // The flag is set before the final flush so that WriteAsync rejects new batches
                // while it runs.
                _disposed = true;
                // 释放资源时强制清空剩余队列
                 FlushAllAsync().GetAwaiter().GetResult();
                _writeLock?.Dispose();
            }
        }

        /// <summary>
        /// 强制写入所有剩余数据（包含重试队列），用于 Dispose
        /// </summary>
        private async Task FlushAllAsync()
        {
            // Unlike FlushAsync, this waits for the lock, so it starts only after any running
            // flush ends.
            await _writeLock.WaitAsync();
            try
            {
                // Each failing point is dropped once it exceeds MaxRetryCount, so the loop ends;
                // until then Dispose waits through each retry delay.
                while (!_queue.IsEmpty || !_retryQueue.IsEmpty)
                {
                    var batch = new List<DataWithRetry>(_options.BatchSize);
                    var now = DateTime.UtcNow;
                    
                    var delayedRetries = new List<DataWithRetry>();
                    while (batch.Count < _options.BatchSize && _retryQueue.TryDequeue(out var retryItem))
                    {
                        if (retryItem.NextRetryTime > now)
                        {
                            delayedRetries.Add(retryItem);
                        }
                        else
                        {
                            batch.Add(retryItem);
                        }
                    }

                    foreach (var delayed in delayedRetries)
                    {
                        _retryQueue.Enqueue(delayed);
                    }

                    while (batch.Count < _options.BatchSize && _queue.TryDequeue(out var item))
                    {
                        batch.Add(item);
                    }

                    if (batch.Count > 0)
                    {
                        await WriteBatchWithRetryAsync(batch);
                    }
                    else if (_retryQueue.Count > 0)
                    {
                        // 只有重试队列还在，且未到时间，等待下一个重试时间
                        var nextRetryTime = _retryQueue.Min(x => x.NextRetryTime);
                        // When only retries that are not yet due remain, this sleeps until the
                        // earliest is due instead of spinning; a non-positive wait loops straight
                        // back.
                        var waitTime = (int)(nextRetryTime - DateTime.UtcNow).TotalMilliseconds;
                        if (waitTime > 0)
                        {
                            await Task.Delay(waitTime);
                        }
                    }
                }
            }
            finally
            {
                _writeLock.Release();
            }
        }
    }
}
