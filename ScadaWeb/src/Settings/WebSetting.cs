namespace Scada.Web.Settings
{
    /// <summary>
    /// The web's application options, read from BridavelApplictionOptionConfig.json.
    /// </summary>
    public class WebSetting
    {
        /// <summary>
        /// How long an access token is good, in minutes.
        /// </summary>
        public int TokenExpireMinutes { get; set; } = 30;
    }
}
