/*
 * Quartz job that, on each trigger, pushes one batch of queued points from the shared WriteService
 * to InfluxDB.
 */
using Quartz;
using System.Threading.Tasks;
using Bridavel.InfluxDBSink.Services;

namespace Bridavel.InfluxDBSink.Jobs
{
    internal class BatchWriteJob : IJob
    {
        private readonly WriteService _service;

        public BatchWriteJob(WriteService service)
        {
            _service = service;
        }

        public async Task Execute(IJobExecutionContext context)
        {
            await _service.FlushAsync();
        }
    }
}
