// Stand-in for the InfluxData.Net client library: the server version the client is made for.
namespace InfluxData.Net.Common.Enums
{
    public enum InfluxDbVersion
    {
        v_1_3
    }
}
