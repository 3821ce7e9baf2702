// Stand-in for the FluentScheduler library: jobs run now and then at a fixed interval, each on its own
// loop so that a run never overlaps the one before it.
using System.Collections.Concurrent;

namespace FluentScheduler
{
    /// <summary>
    /// Keeps the scheduled jobs; jobs added before Initialize start when it is called.
    /// </summary>
    public static class JobManager
    {
        private static readonly ConcurrentDictionary<string, Schedule> schedules = new();
        private static volatile bool running;

        public static void Initialize()
        {
            running = true;
            foreach (Schedule schedule in schedules.Values)
                schedule.Start();
        }

        /// <summary>
        /// Adds a job; a job with the name of a scheduled one replaces it.
        /// </summary>
        public static void AddJob(Action job, Action<Schedule> schedule)
        {
            var s = new Schedule(job);
            schedule(s);
            string key = s.Name ?? Guid.NewGuid().ToString();
            schedules.AddOrUpdate(key, s, (_, old) => { old.Stop(); return s; });
            if (running)
                s.Start();
        }

        public static void RemoveJob(string name)
        {
            if (name != null && schedules.TryRemove(name, out Schedule s))
                s.Stop();
        }

        public static void RemoveAllJobs()
        {
            foreach (string key in schedules.Keys)
                RemoveJob(key);
        }
    }

    /// <summary>
    /// When and under which name a job runs.
    /// </summary>
    public class Schedule
    {
        private readonly Action job;
        private CancellationTokenSource cts;

        internal Schedule(Action job) => this.job = job;

        internal string Name { get; private set; }
        internal bool RunNow { get; private set; }
        internal TimeSpan? Interval { get; set; }

        public Schedule WithName(string name)
        {
            Name = name;
            return this;
        }

        public Schedule ToRunNow()
        {
            RunNow = true;
            return this;
        }

        public TimeUnit AndEvery(int interval) => new(this, interval);

        internal void Start()
        {
            if (cts != null)
                return;
            cts = new CancellationTokenSource();
            CancellationToken token = cts.Token;
            Task.Run(async () =>
            {
                try
                {
                    if (!RunNow)
                        await Task.Delay(Interval ?? TimeSpan.Zero, token);
                    while (!token.IsCancellationRequested)
                    {
                        job();
                        if (Interval == null)
                            break;
                        await Task.Delay(Interval.Value, token);
                    }
                }
                catch (OperationCanceledException)
                {
                }
            });
        }

        internal void Stop() => cts?.Cancel();
    }

    public class TimeUnit
    {
        private readonly Schedule schedule;
        private readonly int interval;

        internal TimeUnit(Schedule schedule, int interval)
        {
            this.schedule = schedule;
            this.interval = interval;
        }

        public void Milliseconds() => schedule.Interval = TimeSpan.FromMilliseconds(interval);
    }
}
