namespace Scada.Server.DataStorage
{
    /// <summary>
    /// How long the real-time cache keeps data before it is overwritten, in milliseconds.
    /// </summary>
    public enum CoverageCycle
    {
        Seconds15 = 15000,
        Seconds30 = 30000,
        Seconds60 = 60000
    }

    /// <summary>
    /// Least time between two stored readings of one channel, in milliseconds.
    /// </summary>
    public enum SamplingInterval
    {
        Ms100 = 100,
        Ms200 = 200,
        Ms500 = 500,
        Ms1000 = 1000,
        Seconds2 = 2000,
        Seconds5 = 5000,
        Seconds10 = 10000,
        Seconds30 = 30000
    }
}
