/*
 * Reads a bool written as a JSON literal, as text, or as the number 0 or 1, and always writes it
 * back as a plain true or false.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Scada.Extension.Converters
{
    /// <summary>
    /// Reads a bool from true or false, from the text "true", "false", "1" or "0" in any case, or from
    /// the number 1 or 0.
    /// </summary>
    public class FlexibleBoolJsonConverter : JsonConverter<bool>
    {
        public override bool Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            switch (reader.TokenType)
            {
                case JsonTokenType.True:
                    return true;
                case JsonTokenType.False:
                    return false;
                // Only whole 0 and 1 match; 2 fails the pattern and 1.5 fails TryGetInt32, so both
                // leave the switch and reach the throw.
                case JsonTokenType.Number when reader.TryGetInt32(out int n) && n is 0 or 1:
                    return n == 1;
                case JsonTokenType.String:
                    // Trimming lets " TRUE " read as true, while "1" and "0" must match exactly
                    // after trimming.
                    string s = reader.GetString()?.Trim();
                    if (s == "1" || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase))
                        return true;
                    if (s == "0" || string.Equals(s, "false", StringComparison.OrdinalIgnoreCase))
                        return false;
                    // Unmatched text such as "yes" breaks out to the exception below.
                    break;
            }
            throw new JsonException("Not a bool.");
        }

        public override void Write(Utf8JsonWriter writer, bool value, JsonSerializerOptions options) =>
            writer.WriteBooleanValue(value);
    }
}
