namespace LiveData.Engine.Models;

/// <summary>
/// All intervals are in milliseconds; TimeoutMs is also used as the WebSocket keep-alive interval.
/// </summary>
public class LiveDataSettings
{
    /// <summary>
    /// Gets or sets the refresh interval in milliseconds.
    /// </summary>
    public int RefreshIntervalMs { get; set; } = 1000;

    /// <summary>
    /// Interval for sending full data instead of diffs; it should be a multiple of
    /// RefreshIntervalMs to line up with refresh ticks.
    /// </summary>
    public int FullPushIntervalMs { get; set; } = 10000;
    /// <summary>
    /// 超时时间，单位：ms
    /// </summary>
    public int TimeoutMs { get; set; } = 60 * 1000;

    /// <summary>
    /// 连续失败阈值（>= 此值进入降频）
    /// </summary>
    public int FailureThreshold { get; set; } = 5;

    /// <summary>
    /// 降频最小间隔，单位：ms
    /// </summary>
    public int DegradedMinMs { get; set; } = 2000;

    /// <summary>
    /// 降频最大间隔，单位：ms
    /// </summary>
    public int DegradedMaxMs { get; set; } = 60000;
}
