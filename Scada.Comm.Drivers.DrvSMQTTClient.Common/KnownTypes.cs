using System.Text.Json;

namespace Scada.Comm.Drivers.DrvSMQTTClient.Common
{
    /// <summary>
    /// The data type names a topic can be configured with and the .NET type each stands for. Names
    /// are matched ignoring case.
    /// </summary>
    public static class KnownTypes
    {
        public static Dictionary<string, Type> Types { get; } = new(StringComparer.OrdinalIgnoreCase)
        {
            { "bool", typeof(bool) },
            { "byte", typeof(byte) },
            { "short", typeof(short) },
            { "int", typeof(int) },
            { "long", typeof(long) },
            { "float", typeof(float) },
            { "double", typeof(double) },
            { "string", typeof(string) },
            { "DateTime", typeof(DateTime) },
            { "json", typeof(JsonElement) }
        };
    }
}
