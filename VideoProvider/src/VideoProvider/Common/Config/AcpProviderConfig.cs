/*
 * Holds the settings for one entry of VideoProviderConfig.AcpConfigs; each property defaults to an
 * empty string, zero or false.
 */
namespace VideoProvider.Common.Config
{
    public class ACPProviderConfig
    {
        public string Address { get; set; } = string.Empty;
        public string Sn { get; set; } = string.Empty;
        public int DeviceType { get; set; } = 0;
        public bool ControlDevice { get; set; }
    }
}
