using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Scada.Extension.Converters
{
    /// <summary>
    /// Reads a date as local time: text in any invariant form (a time with a zone or offset is
    /// turned to local time, one without is taken as local) or a number of Unix milliseconds.
    /// </summary>
    public class LocalDateTimeConverter : JsonConverter<DateTime>
    {
        public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.Number)
                return DateTimeOffset.FromUnixTimeMilliseconds(reader.GetInt64()).LocalDateTime;
            if (reader.TokenType == JsonTokenType.String &&
                DateTime.TryParse(reader.GetString(), CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var time))
                return time;
            throw new JsonException("Not a date.");
        }

        public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options) =>
            writer.WriteStringValue(value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value);
    }
}
