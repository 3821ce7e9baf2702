/*
 * Extension methods that turn a JsonElement into text or into a value of a requested CLR type. The
 * generic To<T> forwards to the Type-based To. That method handles JSON null first, then a fixed
 * set of primitive types through the matching JsonElement getters, then enums by name. Any other
 * type goes through full deserialization with the given options, and every conversion failure
 * comes out as a JsonException.
 */
using System.Text.Json;

namespace ExtWebView2.Common;

public static class JsonElementExt
    {
        public static string ToJsonStr(this JsonElement element)
        {
            // A JSON string gives its unquoted content. Other kinds go through
            // JsonElement.ToString, which gives raw JSON for objects, arrays and numbers and an
            // empty string for null.
            if (element.ValueKind == JsonValueKind.String)
                return element.GetString()!;
            return element.ToString();
        }

        public static T? To<T>(this JsonElement element, JsonSerializerOptions? options = null)
        {
            return (T?)element.To(typeof(T), options);
        }

        public static object? To(this JsonElement element, Type type, JsonSerializerOptions? options = null)
        {
            if (element.ValueKind == JsonValueKind.Null)
            {
                // JSON null becomes the default instance for value types (0 for int, null for
                // int?) and null for other types.
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }

            try
            {
                if (type == typeof(string))
                {
                    // A JSON string gives its content; an object or array is passed on as its JSON text.
                    return element.ValueKind == JsonValueKind.String ? element.GetString() : element.GetRawText();
                }

                // Each primitive getter throws when the JSON kind differs, so "5" sent as a JSON
                // string and requested as int fails instead of converting.
                if (type == typeof(int))
                {
                    return element.GetInt32();
                }

                if (type == typeof(bool))
                {
                    return element.GetBoolean();
                }

                if (type == typeof(double))
                {
                    return element.GetDouble();
                }

                if (type == typeof(decimal))
                {
                    return element.GetDecimal();
                }

                if (type == typeof(long))
                {
                    return element.GetInt64();
                }

                if (type == typeof(float))
                {
                    return element.GetSingle();
                }

                if (type == typeof(DateTime))
                {
                    return element.GetDateTime();
                }

                if (type.IsEnum)
                {
                    // Enums must arrive as JSON strings. Enum.Parse accepts a member name with
                    // exact case or a numeric string such as "1", while a JSON number makes
                    // GetString throw.
                    string? str = element.GetString();
                    return Enum.Parse(type, str);
                }

                return JsonSerializer.Deserialize(element.GetRawText(), type, options);
            }
            catch (Exception e)
            {
                // The original exception is kept as the inner exception.
                throw new JsonException($"Error converting JsonElement to {type.FullName}: {e.Message}", e);
            }
        }
    }
