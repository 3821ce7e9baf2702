/*
 * Deletes points older than the retention period from the Numeric and Text measurements of the
 * configured InfluxDB database each time Quartz runs it. The measurements are cleaned in order,
 * with one DELETE statement each and a log entry before and after. An exception is logged and not
 * rethrown, and it skips any measurement not yet cleaned.
 */
using InfluxData.Net.InfluxDb;
using Quartz;
using Scada.Log;
using System;
using System.Threading.Tasks;
using Bridavel.InfluxDBSink.Infrastructure;

namespace Bridavel.InfluxDBSink.Jobs
{
    internal class CleanupJob(InfluxDBSinkOptions opt, InfluxDbClient client, ILog log) : IJob
    {
        private readonly InfluxDBSinkOptions _opt = opt;
        private readonly InfluxDbClient _client = client;
        private readonly ILog _log = log;

        public async Task Execute(IJobExecutionContext context)
        {
            try
            {
                // At least one day of data is kept: a setting of 0 or -5 becomes 1, so the
                // threshold is 24 hours before now.
                int retentionDays = Math.Max(1, _opt.RetentionDays);
                DateTime threshold = DateTime.UtcNow.AddDays(-retentionDays);
                string influxTime = threshold.ToString("yyyy-MM-ddTHH:mm:ssZ");

                string[] measurements = ["Numeric"/* must be the same as defined when write data*/, "Text" /* must be the same as defined when write data*/];

                foreach (var measurement in measurements)
                {
                    // Delete data older than the configured threshold
                    string query = $"DELETE FROM \"{measurement}\" WHERE time < '{influxTime}'";
                    _log.WriteInfo($"[CleanupJob] Starting cleanup for measurement: {measurement}, before: {influxTime}   QL: {query}");

                    await _client.Client.QueryAsync(query, _opt.DbName);

                    _log.WriteInfo($"[CleanupJob] Cleanup completed for measurement: {measurement}");

                }
            }
            catch (Exception ex)
            {
                _log.WriteError($"[CleanupJob] Exception occurred during InfluxDB cleanup: {ex}");
            }
        }
    }
}
