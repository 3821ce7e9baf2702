namespace Bridavel.InfluxDBSink.Infrastructure
{
    /// <summary>
    /// Connection, sampling, batching and retention settings of the InfluxDB sink.
    /// </summary>
    public class InfluxDBSinkOptions
    {
        public string Url { get; set; } = "http://127.0.0.1:8086";
        public string User { get; set; }
        public string Password { get; set; }
        public string DbName { get; set; }

        /// <summary>
        /// Points older than this many days are deleted by the cleanup job; values below 1 count as 1.
        /// </summary>
        public int RetentionDays { get; set; }

        /// <summary>
        /// Delay before a failed write is tried again; zero or less means 1000 ms.
        /// </summary>
        public int RetryIntervalMs { get; set; }

        /// <summary>
        /// Least time between two written readings of one channel.
        /// </summary>
        public int SampleIntervalMs { get; set; }

        /// <summary>
        /// Most points written by one flush.
        /// </summary>
        public int BatchSize { get; set; } = 5000;

        public int MaxRetryCount { get; set; }

        /// <summary>
        /// Whether text readings are stored in the "Text" measurement.
        /// </summary>
        public bool SaveTextData { get; set; }
    }
}
