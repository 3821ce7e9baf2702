// Stand-in for the InfluxData.Net client library: the client and its basic module, speaking the
// InfluxDB 1.x HTTP API (line protocol to /write, InfluxQL to /query).
using System.Globalization;
using System.Text;
using System.Text.Json;
using InfluxData.Net.Common.Enums;
using InfluxData.Net.Common.Infrastructure;
using InfluxData.Net.InfluxDb.Models;
using InfluxData.Net.InfluxDb.Models.Responses;

namespace InfluxData.Net.InfluxDb
{
    public class InfluxDbClient
    {
        /// <summary>
        /// The version argument is ignored here and every request follows the InfluxDB 1.x HTTP
        /// API, whereas the InfluxData.Net client uses the version to choose how it builds its
        /// requests for that server.
        /// </summary>
        public InfluxDbClient(string url, string username, string password, InfluxDbVersion version)
        {
            Client = new BasicClientModule(url, username, password);
        }

        public BasicClientModule Client { get; }
    }

    public class BasicClientModule
    {
        private readonly HttpClient http = new();
        private readonly string baseUrl;
        private readonly string auth;

        internal BasicClientModule(string url, string username, string password)
        {
            baseUrl = url.TrimEnd('/');
            auth = string.IsNullOrEmpty(username) ? "" : $"&u={Uri.EscapeDataString(username)}&p={Uri.EscapeDataString(password ?? "")}";
        }

        /// <summary>
        /// Runs InfluxQL statements and returns the series of all their results; an error reply throws.
        /// </summary>
        public async Task<IEnumerable<Serie>> QueryAsync(string query, string dbName = null)
        {
            // POST runs reading and writing statements (SELECT as well as CREATE or DELETE).
            using var response = await http.PostAsync(
                $"{baseUrl}/query?db={Uri.EscapeDataString(dbName ?? "")}&q={Uri.EscapeDataString(query)}{auth}", null);
            string body = await response.Content.ReadAsStringAsync();
            using var doc = JsonDocument.Parse(body);
            JsonElement root = doc.RootElement;
            ThrowOnError(root, response);

            var series = new List<Serie>();
            if (!root.TryGetProperty("results", out JsonElement results))
                return series;

            foreach (JsonElement result in results.EnumerateArray())
            {
                ThrowOnError(result, response);
                if (!result.TryGetProperty("series", out JsonElement items))
                    continue;

                foreach (JsonElement item in items.EnumerateArray())
                {
                    var serie = new Serie { Name = item.TryGetProperty("name", out JsonElement name) ? name.GetString() : null };
                    if (item.TryGetProperty("tags", out JsonElement tags))
                        foreach (JsonProperty tag in tags.EnumerateObject())
                            serie.Tags[tag.Name] = tag.Value.GetString();
                    if (item.TryGetProperty("columns", out JsonElement columns))
                        serie.Columns = columns.EnumerateArray().Select(c => c.GetString()).ToList();
                    if (item.TryGetProperty("values", out JsonElement values))
                        serie.Values = values.EnumerateArray()
                            .Select(row => (IList<object>)row.EnumerateArray().Select(ToValue).ToList()).ToList();
                    series.Add(serie);
                }
            }

            return series;
        }

        /// <summary>
        /// Writes the points in line protocol, their timestamps in the given precision (n, u, ms, s, m, h).
        /// </summary>
        public async Task<InfluxDataApiResponse> WriteAsync(IEnumerable<Point> points, string dbName = null, string precision = "ms")
        {
            string lines = string.Join("\n", points.Select(p => ToLine(p, precision)));
            using var response = await http.PostAsync(
                $"{baseUrl}/write?db={Uri.EscapeDataString(dbName ?? "")}&precision={precision}{auth}",
                new StringContent(lines, Encoding.UTF8, "text/plain"));
            return new InfluxDataApiResponse(response.StatusCode, await response.Content.ReadAsStringAsync());
        }

        private static void ThrowOnError(JsonElement element, HttpResponseMessage response)
        {
            if (element.TryGetProperty("error", out JsonElement error))
                throw new InvalidOperationException($"InfluxDB error ({(int)response.StatusCode}): {error.GetString()}");
        }

        /// <summary>
        /// Every JSON number becomes a double here and times stay RFC3339 strings, whereas the
        /// library's JSON parsing gives whole numbers as long and ISO date strings as DateTime.
        /// </summary>
        private static object ToValue(JsonElement e) => e.ValueKind switch
        {
            JsonValueKind.Number => e.GetDouble(),
            JsonValueKind.String => e.GetString(),
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            _ => null
        };

        private static string ToLine(Point point, string precision)
        {
            var line = new StringBuilder(Escape(point.Name, ", "));
            foreach (var tag in point.Tags ?? new Dictionary<string, object>())
            {
                string value = Convert.ToString(tag.Value, CultureInfo.InvariantCulture);
                if (!string.IsNullOrEmpty(value))
                    line.Append(',').Append(Escape(tag.Key, ",= ")).Append('=').Append(Escape(value, ",= "));
            }

            line.Append(' ').AppendJoin(',', point.Fields.Where(f => f.Value != null)
                .Select(f => Escape(f.Key, ",= ") + "=" + FieldValue(f.Value)));

            if (point.Timestamp is DateTime time)
            {
                long ticks = (time.ToUniversalTime() - DateTime.UnixEpoch).Ticks;
                line.Append(' ').Append(precision switch
                {
                    "n" or "ns" => ticks * 100,
                    "u" => ticks / 10,
                    "ms" => ticks / TimeSpan.TicksPerMillisecond,
                    "s" => ticks / TimeSpan.TicksPerSecond,
                    "m" => ticks / TimeSpan.TicksPerMinute,
                    "h" => ticks / TimeSpan.TicksPerHour,
                    _ => throw new ArgumentOutOfRangeException(nameof(precision), precision, null)
                });
            }

            return line.ToString();
        }

        private static string FieldValue(object value) => value switch
        {
            string s => "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"",
            bool b => b ? "true" : "false",
            sbyte or byte or short or ushort or int or uint or long => Convert.ToString(value, CultureInfo.InvariantCulture) + "i",
            _ => Convert.ToString(value, CultureInfo.InvariantCulture)
        };

        private static string Escape(string text, string special)
        {
            var sb = new StringBuilder();
            foreach (char c in text)
                sb.Append(special.Contains(c) ? "\\" + c : c.ToString());
            return sb.ToString();
        }
    }
}
