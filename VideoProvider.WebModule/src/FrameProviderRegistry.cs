/*
 * Holds the video configuration, loaded once from the web config directory at construction, and a
 * case-insensitive map from camera sn to its running frame provider. Create starts a player and
 * stores it, TryGet serves lookups for the stream endpoint, and Dispose disposes every stored
 * provider and then empties the map.
 */
using FrameProvider.Common;
using Scada.Web;
using System.Collections.Concurrent;
using VideoProvider.Common.Config;
using VideoProviderACP.Logic;

namespace VideoProvider.WebModule
{
    public sealed class FrameProviderRegistry : IDisposable
    {
        public VideoProviderConfig Config => _config;
        private readonly VideoProviderConfig _config;
        private readonly ConcurrentDictionary<string, IFrameProvider> _cache =
            new(StringComparer.OrdinalIgnoreCase);
        public FrameProviderRegistry(WebDirs webDirs)
        {
            if (webDirs == null)
            {
                throw new ArgumentNullException(nameof(webDirs));
            }
            _config = ConfigManager.Load(webDirs.ConfigDir);
        }

        public bool TryGet(string sn, out IFrameProvider provider)
        {
            provider = null;
            if (string.IsNullOrWhiteSpace(sn))
            {
                return false;
            }
            return _cache.TryGetValue(sn, out provider);
        }

        /// <summary>Returns a snapshot of all registered providers.</summary>
        public IReadOnlyCollection<(string sn, IFrameProvider provider)> Snapshot()
            => _cache.Select(kv => (kv.Key, kv.Value)).ToArray();

        public IFrameProvider Create(ACPProviderConfig config, AcpHelper acp)
        {
            var player = new AcpImagePlayer(acp, config)
                .Start();
            // A later Create with the same sn, ignoring case, replaces the stored entry.
            _cache[config.Sn] = player;
            return player;
        }

        public void Dispose()
        {
            foreach (var kv in _cache)
            {
                // Each provider is disposed in its own try block, so one failing disposal does not
                // stop the rest.
                try
                {
                    kv.Value.Dispose();
                }
                catch { }
            }
            _cache.Clear();
        }
    }
}
