/*
 * Top-level settings with a flag that defaults to false and a list of device entries; Default
 * builds a new instance on each access.
 */
namespace VideoProvider.Common.Config
{
    public class VideoProviderConfig
    {
        public bool Enabled { get; set; } = false;
        public List<ACPProviderConfig> AcpConfigs { get; set; } = new();
        public static VideoProviderConfig Default => new()
        {
            Enabled = false
        };
    }
}
