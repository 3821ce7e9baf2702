// Stand-in for the InfluxData.Net client library: one point to write.
namespace InfluxData.Net.InfluxDb.Models
{
    public class Point
    {
        public string Name { get; set; }
        public IDictionary<string, object> Tags { get; set; } = new Dictionary<string, object>();
        public IDictionary<string, object> Fields { get; set; } = new Dictionary<string, object>();
        public DateTime? Timestamp { get; set; }
    }
}
