/*
 * Builds System.Text.Json converters that read one-dimensional arrays and List<T> from either a
 * JSON array or a single value. CanConvert and CreateConverter both rely on ItemType, which gives
 * the element type or null for types the factory does not handle. The factory closes the generic
 * Converter over the collection and element types. Reading collects items into a List<T>, while
 * writing always emits a normal JSON array.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Scada.Extension.Converters
{
    /// <summary>
    /// Reads a list or an array (except byte[], which is base64 text) from a JSON array or from a single
    /// value, which becomes its only item.
    /// </summary>
    public class FlexibleArrayJsonConverterFactory : JsonConverterFactory
    {
        public override bool CanConvert(Type typeToConvert) => ItemType(typeToConvert) != null;

        public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options) =>
            (JsonConverter)Activator.CreateInstance(typeof(Converter<,>).MakeGenericType(typeToConvert, ItemType(typeToConvert)));

        /// <summary>
        /// IsSZArray excludes multi-dimensional arrays; returning null here makes CanConvert false
        /// for every other type.
        /// </summary>
        private static Type ItemType(Type type) =>
            type.IsSZArray && type != typeof(byte[]) ? type.GetElementType()
            : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0]
            : null;

        private class Converter<TCollection, T> : JsonConverter<TCollection> where TCollection : IEnumerable<T>
        {
            public override TCollection Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                var items = new List<T>();
                // On a non-array token the reader already sits on the value, so 5 read as int[]
                // gives [5]; inside an array each Read moves to the next item until EndArray.
                if (reader.TokenType != JsonTokenType.StartArray)
                    items.Add(JsonSerializer.Deserialize<T>(ref reader, options));
                else
                    while (reader.Read() && reader.TokenType != JsonTokenType.EndArray)
                        items.Add(JsonSerializer.Deserialize<T>(ref reader, options));
                // The cast through object is needed because List<T> cannot be cast to TCollection
                // directly; for arrays ToArray first gives the T[] the property expects.
                return (TCollection)(object)(typeof(TCollection).IsArray ? items.ToArray() : items);
            }

            public override void Write(Utf8JsonWriter writer, TCollection value, JsonSerializerOptions options)
            {
                writer.WriteStartArray();
                foreach (T item in value)
                    JsonSerializer.Serialize(writer, item, options);
                writer.WriteEndArray();
            }
        }
    }
}
