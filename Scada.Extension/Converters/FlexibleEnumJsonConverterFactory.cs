/*
 * Lets System.Text.Json handle any enum type: CanConvert accepts enums, and CreateConverter builds
 * a Converter<T> for that exact type. Reading takes a JSON number as the underlying value, or a
 * string as a case-insensitive name; writing emits the number.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Scada.Extension.Converters
{
    /// <summary>
    /// Reads an enum from its name in any case or from its number, given as a number or as text;
    /// writes its number.
    /// </summary>
    public class FlexibleEnumJsonConverterFactory : JsonConverterFactory
    {
        public override bool CanConvert(Type typeToConvert) => typeToConvert.IsEnum;

        /// <summary>
        /// The enum type is known only at run time, so the generic converter is closed over it by
        /// reflection.
        /// </summary>
        public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options) =>
            (JsonConverter)Activator.CreateInstance(typeof(Converter<>).MakeGenericType(typeToConvert));

        private class Converter<T> : JsonConverter<T> where T : struct, Enum
        {
            public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                // Enum.ToObject does not check that the number names a member; 99 reads as (T)99.
                if (reader.TokenType == JsonTokenType.Number)
                    return (T)Enum.ToObject(typeof(T), reader.GetInt64());
                // With ignoreCase true, "warning" matches Warning; a numeric string such as "2"
                // also parses.
                if (reader.TokenType == JsonTokenType.String && Enum.TryParse(reader.GetString(), true, out T value))
                    return value;
                throw new JsonException($"Not a {typeof(T).Name}.");
            }

            public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options) =>
                writer.WriteNumberValue(Convert.ToInt64(value));
        }
    }
}
