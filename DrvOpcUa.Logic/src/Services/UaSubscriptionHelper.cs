using System.Linq;
using Opc.Ua;
using Opc.Ua.Client;
using Scada.Log;

namespace Scada.Comm.Drivers.DrvOpcUa.Logic.Services
{
    /// <summary>
    /// Holds at most one subscription; repeated EnsureSubscription calls return it unchanged.
    /// </summary>
    internal sealed class UaSubscriptionHelper
    {
        private readonly ILog _log;

        private Subscription? _sub;

        public UaSubscriptionHelper(ILog log)
        {
            _log = log;
        }

        /// <summary>
        /// Create (or reset) a subscription on top of the session, with sane defaults.
        /// </summary>
        public Subscription EnsureSubscription(
            ISession session,
            string displayName = "dyn",
            int publishingIntervalMs = 200,
            uint keepAliveCount = 10,
            uint lifetimeCount = 10_000)
        {
            // Returns the existing subscription as is; later parameter values are ignored until
            // Close resets it.
            if (_sub is not null) return _sub;

            _sub = new Subscription(session.DefaultSubscription)
            {
                DisplayName = displayName,
                PublishingEnabled = true,
                PublishingInterval = publishingIntervalMs,
                KeepAliveCount = keepAliveCount,
                LifetimeCount = lifetimeCount
            };

            // The subscription must be added to the session before Create, which creates it on the
            // server. One the server refuses is removed again, so the next call creates a new one.
            session.AddSubscription(_sub);
            try
            {
                _sub.Create();
            }
            catch
            {
                session.RemoveSubscription(_sub);
                _sub = null;
                throw;
            }

            _log.Debug($"[UaSub] Created subscription '{displayName}'");
            return _sub;
        }

        /// <summary>
        /// “Fast” callback: notification → callback(mi, dataValue)
        /// </summary>
        public void SetFastDataChangeCallback(Action<MonitoredItem, DataValue> onValue)
        {
            if (_sub is null) throw new InvalidOperationException("Subscription not created.");

            // Replaces any previous callback. Notifications for items no longer found by client
            // handle are dropped.
            _sub.FastDataChangeCallback = (subscription, notification, _) =>
            {
                if (notification?.MonitoredItems is null) return;

                foreach (var n in notification.MonitoredItems)
                {
                    var mi = _sub.FindItemByClientHandle(n.ClientHandle);
                    if (mi != null)
                        onValue(mi, n.Value);
                }
            };
        }

        /// <summary>
        /// Create monitored item for list of nodeIds (Value attribute).
        /// </summary>
        public void AddOrUpdateMonitoredItems(IEnumerable<string> nodeIds)
        {
            if (_sub is null) throw new InvalidOperationException("Subscription not created.");

            // Items already monitored are matched by StartNodeId text, exactly, so calling again
            // with the same ids adds nothing.
            var existing = new HashSet<string>(
                _sub.MonitoredItems.Select(i => i.StartNodeId?.ToString() ?? ""),
                StringComparer.Ordinal);

            var toAdd = new List<MonitoredItem>();
            foreach (var id in nodeIds.Distinct(StringComparer.Ordinal))
            {
                if (existing.Contains(id)) continue;

                toAdd.Add(new MonitoredItem(_sub.DefaultItem)
                {
                    StartNodeId = new NodeId(id),
                    AttributeId = Attributes.Value,
                    SamplingInterval = 100,      // ms
                    QueueSize = 10,
                    DiscardOldest = true,
                    MonitoringMode = MonitoringMode.Reporting
                });
            }

            if (toAdd.Count > 0)
            {
                _sub.AddItems(toAdd);
                // ApplyChanges creates the new items on the server; AddItems alone only registers
                // them locally.
                _sub.ApplyChanges();
                _log.Debug($"[UaSub] Added {toAdd.Count} monitored items");
            }
        }

        public void Close(ISession? session)
        {
            try
            {
                if (_sub is not null)
                {
                    // The callback is cleared first so no notification reaches the caller during
                    // teardown.
                    _sub.FastDataChangeCallback = null;
                    if (session is not null)
                    {
                        // Session may no longer exist.
                        try
                        {
                            _sub.Delete(true);
                            session.RemoveSubscription(_sub);
                        }
                        catch (Exception ex)
                        {
                            _log.WriteError(ex, "[UaSub] Failed to remove subscription.");
                        }
                    }

                    // Reset even when server removal fails, so the next EnsureSubscription creates
                    // a fresh one.
                    _sub = null;
                    _log.Debug("[UaSub] Closed.");
                }
            }
            catch (Exception ex)
            {
                _log.WriteError(ex, "[UaSub] Close failed.");
            }
        }
    }
}
