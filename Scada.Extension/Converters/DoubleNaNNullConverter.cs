/*
 * Lets a JSON double carry NaN, which JSON numbers cannot express, by mapping NaN to null in both
 * directions. Reading also accepts a number written as a string, so "3.5" gives 3.5, and any other
 * token throws JsonException.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Scada.Extension.Converters
{
    /// <summary>
    /// Writes NaN as null and reads null as NaN; numbers may also come as text.
    /// </summary>
    public class DoubleNaNNullConverter : JsonConverter<double>
    {
        public override double Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.Null)
                return double.NaN;
            if (reader.TokenType == JsonTokenType.Number)
                return reader.GetDouble();
            // The invariant culture fixes '.' as the decimal separator whatever the machine's
            // locale.
            if (reader.TokenType == JsonTokenType.String &&
                double.TryParse(reader.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                return value;
            throw new JsonException("Not a number.");
        }

        public override void Write(Utf8JsonWriter writer, double value, JsonSerializerOptions options)
        {
            // This branch is needed because Utf8JsonWriter refuses to write NaN as a number.
            if (double.IsNaN(value))
                writer.WriteNullValue();
            else
                writer.WriteNumberValue(value);
        }
    }
}
