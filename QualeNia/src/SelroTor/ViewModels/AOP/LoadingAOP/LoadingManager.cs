/*
 * Tracks overlapping loading sessions under one lock and exposes their combined state: busy while
 * any session remains, showing the message of the last session the dictionary enumerates.
 * StartSession adds a session and EndSession removes it. A timer ticks every second after a 500 ms
 * delay and drops sessions whose ExpireAt has passed, so a session that is never ended still
 * clears after its timeout.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using QualeNia.Aop.LoadingAOP;

namespace SelroTor.ViewModels.AOP.LoadingAOP
{
    public partial class LoadingManager : ObservableObject, ILoadingManager
    {
        private readonly Timer _timer;
        [ObservableProperty]
        private bool isBusy;
        [ObservableProperty]
        private string busyMessage;
        private readonly Dictionary<Guid, LoadingSession> _sessions = [];
        private readonly object _lock = new();
        public LoadingManager()
        {
            _timer = new Timer(_ => Cleanup(), null, 500, 1000);
        }

        public Guid StartSession(string message, int timeoutMilliseconds = 30000,
            int? minDurationMilliseconds = null)
        {
            var now = DateTime.UtcNow;
            var session = new LoadingSession
            {
                Message = message,
                CreatedAt = now,
                ExpireAt = now.AddMilliseconds(timeoutMilliseconds),
                MinVisibleUntil = minDurationMilliseconds != null
                    ? now.AddMilliseconds(minDurationMilliseconds.Value)
                    : null
            };
            lock (_lock)
            {
                _sessions[session.Id] = session;
                UpdateBusyState();
            }

            return session.Id;
        }

        public void EndSession(Guid id)
        {
            lock (_lock)
            {
                // An unknown or already removed id is ignored.
                if (_sessions.TryGetValue(id, out var session))
                {
                    var now = DateTime.UtcNow;
                    // Ending before the minimum visible time only moves ExpireAt to that time;
                    // with a 2000 ms minimum and an end at 500 ms, the tick near 2500 ms removes
                    // the session.
                    if (session.MinVisibleUntil is not null && now < session.MinVisibleUntil.Value)
                    {
                        session.ExpireAt = session.MinVisibleUntil.Value;
                    }
                    else
                    {
                        _sessions.Remove(id);
                    }
                    UpdateBusyState();
                }
            }
        }

        private void Cleanup()
        {
            lock (_lock)
            {

                var now = DateTime.UtcNow;
                // The ids are collected with ToList first, because removing entries while
                // enumerating the dictionary would throw.
                foreach (var id in _sessions.Where(kv => kv.Value.ExpireAt <= now).Select(kv => kv.Key).ToList())
                {
                    _sessions.Remove(id);
                }

                UpdateBusyState();
            }
        }

        private void UpdateBusyState()
        {
            if (_sessions.Count > 0)
            {
                IsBusy = true;
                // Every caller holds the lock, so the count and the message come from one
                // consistent state.
                BusyMessage = _sessions.Values.Last().Message;
            }
            else
            {
                IsBusy = false;
                BusyMessage = string.Empty;
            }
        }
    }
}
