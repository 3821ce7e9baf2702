/*
 * Preloads the camera frame providers once the host signals that the application has started;
 * StartAsync only registers that callback and returns at once. The callback reloads the
 * configuration and stops early if it is disabled or lists no cameras. It then builds one
 * AcpHelper per distinct address and asks the registry to create a provider for each camera,
 * passing the helper for its address. An exception is logged and ends the preload, while providers
 * created before it stay registered.
 */
using Microsoft.Extensions.Hosting;
using Scada.Log;
using Scada.Web;
using sinsegye.acpsharp.acp;
using VideoProvider.Common.Config;
using VideoProviderACP.Logic;

namespace VideoProvider.WebModule
{
    /// <summary>Preloads the configured frame providers once the application has started.</summary>
    public sealed class VideoBootstrapHostedService : IHostedService
    {
        private readonly ILog _logger;
        private readonly FrameProviderRegistry _registry;
        private readonly WebDirs _webDirs;
        private readonly IHostApplicationLifetime _lifetime;
        /// <summary>
        /// The map is keyed by camera address, so cameras that share an address share one
        /// AcpHelper.
        /// </summary>
        private Dictionary<string, AcpHelper> _acpMaps;

        public VideoBootstrapHostedService(
            ILog logger,
            FrameProviderRegistry registry,
            WebDirs webDirs,
            IHostApplicationLifetime lifetime)
        {
            _logger = logger;
            _registry = registry;
            _webDirs = webDirs;
            _lifetime = lifetime;
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            _lifetime.ApplicationStarted.Register(() =>
            {
                try
                {
                    var cfg = ConfigManager.Load(_webDirs.ConfigDir);
                    if (!cfg.Enabled)
                    {
                        _logger.WriteInfo($"[Video] Configuration not enabled. Skipping preload.");
                        return;
                    }
                    if (cfg.AcpConfigs == null || !cfg.AcpConfigs.Any())
                    {
                        _logger.WriteInfo($"[Video] No camera configuration found. Skipping preload.");
                        return;
                    }
                    _logger.WriteInfo($"[Video] Starting preload: {cfg?.AcpConfigs?.Count} camera(s).");

                    // Distinct prevents a duplicate-key exception in ToDictionary; for example,
                    // three cameras on two addresses yield two helpers.
                    _acpMaps = cfg.AcpConfigs.Select(x => x.Address)
                        .Distinct()
                        .ToDictionary(x => x, x => new AcpHelper(new AcpClientConfig()
                        {
                            DeviceID = x,
                        }));

                    cfg.AcpConfigs.ForEach(x =>
                    {
                        // This lookup always finds a helper, because every camera's address was
                        // added to the map above.
                        _registry.Create(x, _acpMaps[x.Address]);
                        _logger.WriteInfo($"[Video] ItemPreload completed " + x.Sn + ".");
                    });
                }
                catch (Exception ex)
                {
                    _logger.Error($"[Video] Exception occurred during preload.", ex);
                }
            });

            return Task.CompletedTask;
        }

        /// <summary>
        /// Nothing is stopped here; disposing the providers is left to the registry's Dispose.
        /// </summary>
        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    }
}
