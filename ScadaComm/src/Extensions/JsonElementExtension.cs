/*
 * Converts a System.Text.Json element into a .NET type chosen at run time, accepting loosely typed
 * input such as numbers or booleans sent as strings. ConvertToItem is the entry point. Array
 * targets are built item by item from a JSON array or a comma-separated string, and every other
 * target goes to ConvertSingleJsonElement. String-kind values go to ParseStringToTarget, other
 * kinds go to the typed JsonElement getters, and any type not listed falls back to JsonSerializer.
 * Every failure surfaces as JsonElementConvertException, whose raw value comes from
 * TryGetElementRawValue, and a failure in an inner step can be wrapped more than once.
 */
using System.Globalization;
using System.Text.Json;

namespace Scada.Comm.Extensions
{
    /// <summary>
    /// Source data vs target type mismatch, leading to unhandled type conversion
    /// </summary>
    public class JsonElementConvertException : Exception
    {
        /// <summary>
        /// The JSON kind of the value that failed; it is always String when the failure happened
        /// while parsing text in ParseStringToTarget.
        /// </summary>
        public JsonValueKind SourceValueKind { get; }
        /// <summary>
        /// String content for string elements, raw JSON text for other kinds, the single split
        /// piece for comma-separated input, or null when the element could not be read.
        /// </summary>
        public string SourceRawValue { get; }
        public Type TargetType { get; }

        /// <summary>
        /// The message embeds the source kind, the raw value and the full name of the target type;
        /// the original error is kept as the inner exception.
        /// </summary>
        public JsonElementConvertException(JsonValueKind sourceValueKind, string sourceRawValue, Type targetType, Exception innerException = null)
            : base($"Failed to convert JSON element of type '{sourceValueKind}' " +
                   $"with value '{sourceRawValue}' to target type '{targetType.FullName}'.",
                innerException)
        {
            SourceValueKind = sourceValueKind;
            SourceRawValue = sourceRawValue;
            TargetType = targetType;
        }
    }

    public static class JsonElementExtension
    {
        /// <summary>
        /// Converts a JsonElement into an instance of the specified type.
        /// Handles various primitive and complex target types gracefully,
        /// even when the JSON content is loosely typed (e.g., a string instead of a number).
        /// </summary>
        /// <param name="element">The JSON element to convert.</param>
        /// <param name="targetType">The target type to convert into (supports arrays).</param>
        /// <returns>An instance of the requested type.</returns>
        public static object ConvertToItem(this JsonElement element, Type targetType)
        {
            // Handle array target type recursively
            if (targetType.IsArray)
            {
                var itemType = targetType.GetElementType();

                try
                {
                    // JSON array -> .NET array
                    if (element.ValueKind == JsonValueKind.Array)
                    {
                        var list = new List<object>();
                        foreach (var arrItem in element.EnumerateArray())
                        {
                            var converted = ConvertSingleJsonElement(arrItem, itemType);
                            list.Add(converted);
                        }
                        // Array.CreateInstance gives a correctly typed array, for example int[]
                        // rather than object[], so callers can cast the result directly; SetValue
                        // unboxes each item into it.
                        var resultArr = Array.CreateInstance(itemType, list.Count);
                        for (int i = 0; i < list.Count; i++)
                            resultArr.SetValue(list[i], i);

                        return resultArr;
                    }
                    // JSON string, convert "a,b,c" -> .NET array
                    if (element.ValueKind == JsonValueKind.String)
                    {
                        var str = element.GetString();
                        if (!string.IsNullOrEmpty(str))
                        {
                            // Pieces are trimmed and empty pieces are dropped, so " 1, ,2 "
                            // becomes [1, 2] for int[]; a piece can never contain a comma, so
                            // "1,234.5" for double[] yields [1, 234.5].
                            var splitted = str.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                            var resultArr = Array.CreateInstance(itemType, splitted.Length);

                            for (int i = 0; i < splitted.Length; i++)
                            {
                                var converted = ParseStringToTarget(splitted[i], itemType);
                                resultArr.SetValue(converted, i);
                            }
                            return resultArr;
                        }
                    }

                    // Unsupported array mapping
                    throw new InvalidOperationException("Expected a JSON array or comma-separated string to map to a .NET array.");
                }
                catch (Exception ex)
                {
                    // Reached for an empty string, for any kind other than array or string, and
                    // when an item fails; the item's own JsonElementConvertException becomes the
                    // inner exception of this one.
                    throw new JsonElementConvertException(element.ValueKind, TryGetElementRawValue(element), targetType, ex);
                }
            }

            // Single-value target type
            return ConvertSingleJsonElement(element, targetType);
        }

        private static object ConvertSingleJsonElement(JsonElement element, Type targetType)
        {
            try
            {
                // Attempt string-based conversion if the JSON type is a string
                if (element.ValueKind == JsonValueKind.String)
                {
                    // String elements are parsed as text first, so "42" becomes an int and "true"
                    // becomes a bool before any typed getter is tried.
                    string strValue = element.GetString();
                    if (strValue != null)
                        return ParseStringToTarget(strValue, targetType);
                }

                // Boolean from number or literal
                if (targetType == typeof(bool))
                {
                    if (element.ValueKind == JsonValueKind.Number)
                    {
                        // Any nonzero integer maps to true, so 5 gives true and 0 gives false; a
                        // number that is not an Int32, such as 1.5, makes GetInt32 throw.
                        return element.GetInt32() != 0;
                    }
                    if (element.ValueKind == JsonValueKind.True)
                        return true;
                    if (element.ValueKind == JsonValueKind.False)
                        return false;
                }

                // For bool this line is reached only when the kind is neither a number, true,
                // false nor a string, so GetBoolean throws and the error is wrapped below.
                if (targetType == typeof(bool)) return element.GetBoolean();
                // Each getter throws when the element kind does not match, for example on a JSON
                // null or object, or when the number is out of range, such as 300 for byte.
                if (targetType == typeof(byte)) return element.GetByte();
                if (targetType == typeof(DateTime)) return element.GetDateTime();
                if (targetType == typeof(double)) return element.GetDouble();
                if (targetType == typeof(short)) return element.GetInt16();
                if (targetType == typeof(int)) return element.GetInt32();
                if (targetType == typeof(long)) return element.GetInt64();
                if (targetType == typeof(sbyte)) return element.GetSByte();
                if (targetType == typeof(float)) return element.GetSingle();
                if (targetType == typeof(string)) return element.GetString();
                if (targetType == typeof(ushort)) return element.GetUInt16();
                if (targetType == typeof(uint)) return element.GetUInt32();
                if (targetType == typeof(ulong)) return element.GetUInt64();

                // Handle complex object or struct
                return JsonSerializer.Deserialize(element.GetRawText(), targetType);
            }
            catch (Exception ex)
            {
                // When the failure came from ParseStringToTarget, the inner exception is already a
                // JsonElementConvertException, so the chain holds two of them.
                throw new JsonElementConvertException(element.ValueKind, TryGetElementRawValue(element), targetType, ex);
            }
        }

        private static object ParseStringToTarget(string strValue, Type targetType)
        {
            try
            {
                // Besides "1" and "0", bool.TryParse accepts "true" and "false" in any letter
                // case; any other text falls through.
                if (targetType == typeof(bool))
                {
                    if (strValue == "1") return true;
                    if (strValue == "0") return false;
                    if (bool.TryParse(strValue, out bool bVal)) return bVal;
                }
                // The integer types use TryParse without a culture, so the current culture
                // applies. Double and float use the invariant culture with NumberStyles.Any, which
                // accepts signs, thousands separators and exponents, so "1,234.5" gives 1234.5.
                if (targetType == typeof(byte) && byte.TryParse(strValue, out var byVal)) return byVal;
                if (targetType == typeof(DateTime) && DateTime.TryParse(strValue, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dtVal)) return dtVal;
                if (targetType == typeof(double) && double.TryParse(strValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var dVal)) return dVal;
                if (targetType == typeof(short) && short.TryParse(strValue, out var sVal)) return sVal;
                if (targetType == typeof(int) && int.TryParse(strValue, out var iVal)) return iVal;
                if (targetType == typeof(long) && long.TryParse(strValue, out var lVal)) return lVal;
                if (targetType == typeof(sbyte) && sbyte.TryParse(strValue, out var sbyVal)) return sbyVal;
                if (targetType == typeof(float) && float.TryParse(strValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var fVal)) return fVal;
                // Strings are returned unchanged, including the empty string.
                if (targetType == typeof(string)) return strValue;
                if (targetType == typeof(ushort) && ushort.TryParse(strValue, out var uSVal)) return uSVal;
                if (targetType == typeof(uint) && uint.TryParse(strValue, out var uiVal)) return uiVal;
                if (targetType == typeof(ulong) && ulong.TryParse(strValue, out var ulVal)) return ulVal;

                // Fallback: assume it's JSON for a complex type
                return JsonSerializer.Deserialize(strValue, targetType);
            }
            catch (Exception ex)
            {
                throw new JsonElementConvertException(JsonValueKind.String, strValue, targetType, ex);
            }
        }

        /// <summary>
        /// Returns null instead of throwing, so building a JsonElementConvertException inside a
        /// catch block cannot fail on an element that cannot be read.
        /// </summary>
        private static string TryGetElementRawValue(JsonElement element)
        {
            try
            {
                if (element.ValueKind == JsonValueKind.String)
                    return element.GetString();
                return element.GetRawText();
            }
            catch
            {
                return null;
            }
        }
    }
}
