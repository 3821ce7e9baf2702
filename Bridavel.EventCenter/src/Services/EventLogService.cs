/*
 * Keeps the most recent events in a ring buffer keyed by EventId and sized to 5000, and stores
 * each published event through the repository. Publishing first appends to the buffer and then
 * inserts the event. Reads are served from the buffer alone, never from the database.
 */
using Scada.Contract.EventCenter.Dto;
using Scada.Data.Models.EventLogDomain;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bridavel.Collections;
using Bridavel.EventCenter.DataBase;

namespace Bridavel.EventCenter.Services
{
    internal class EventLogService
    {
        private readonly EventLogRepository _repository;

        public EventLogService(EventLogRepository repository)
        {
            _repository = repository;
            _buffer = new RecentRingBuffer<EventLog, Guid>(x => x.EventId, BufferLength, false);
        }

        public async Task<Guid> PublishAsync(EventLog eventLog)
        {
            // The event is appended before the database insert, so buffer readers can see it
            // before the insert finishes.
            _buffer.Append(eventLog);
            return await _repository.AddAsync(eventLog);
        }
        private readonly RecentRingBuffer<EventLog, Guid> _buffer;
        private const int BufferLength = 5000;
         
        public Task<(List<EventLog> Events, bool IsInitial)> ReadSinceAsync(
           Guid? fromEventId, int max = BufferLength)
        {

            var (events, isInitial) = _buffer.ReadSince(fromEventId, max);
            // The buffer read is synchronous; the result is copied into a list and wrapped in a
            // completed task.
            return Task.FromResult((events.ToList(), isInitial));
        }
        public async Task<List<EventLog>> ReadRecentAsync(Guid? fromEventId, int max = BufferLength)
        {
            // Same read as ReadSinceAsync, but the IsInitial flag is dropped.
            var (list, _) = await ReadSinceAsync(fromEventId, max).ConfigureAwait(false);
            return list;
        }
    }
}
