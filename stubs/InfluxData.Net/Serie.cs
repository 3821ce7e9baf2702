// Stand-in for the InfluxData.Net client library: one series of a query result.
namespace InfluxData.Net.InfluxDb.Models.Responses
{
    public class Serie
    {
        public string Name { get; set; }
        public IDictionary<string, string> Tags { get; set; } = new Dictionary<string, string>();
        public IList<string> Columns { get; set; } = new List<string>();
        /// <summary>
        /// Rows in column order; JSON numbers are doubles, strings stay strings (times in RFC3339).
        /// </summary>
        public IList<IList<object>> Values { get; set; } = new List<IList<object>>();
    }
}
