using System;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using Scada.Data.Models;
using Scada.Server.AlarmRulesData;
using Scada.Server.Enums;
using Scada.Transport;

/// <summary>
/// Converts a <see cref="Payload"/> value into an NCalc literal string for
/// embedding in `&lt;ValueLiteral&gt; &lt;Op&gt; &lt;JudgeContent&gt;`. The
/// literal must follow NCalc syntax: numbers as-is, strings single-quoted,
/// booleans `true`/`false`, dates ISO 8601 quoted, JSON serialized then
/// quoted.
/// </summary>
internal static class RuleValueExtractor
{
    /// <summary>
    /// Resolves the rule's configured value (per <see cref="RuleContentType"/>)
    /// from the payload and renders it as an NCalc literal string. For
    /// <see cref="RuleContentType.ItemValue"/>, the value is read from
    /// <see cref="AlarmRuleDataConfig.PropertyName"/> if configured (Payload JSON
    /// only), otherwise from the top-level scalar slot matching the payload's
    /// <see cref="PayloadType"/> (with optional array index). The other content
    /// types apply array aggregations (Avg / Sum / Max / Min) or scalar
    /// measurements (CharCount / JsonPropLength / AnyLength).
    /// </summary>
    public static bool TryGetRuleValueString(
        AlarmRuleDataConfig rule,
        Payload payload,
        out string ncalcLiteral)
    {
        ncalcLiteral = null;
        if (payload == null) return false;

        // An unset content type is treated as ItemValue.
        switch (rule.RuleContentType ?? RuleContentType.ItemValue)
        {
            case RuleContentType.ItemValue:
                return TryGetItemValueAsString(rule, payload, out ncalcLiteral);
            case RuleContentType.ArrayAverageValue:
                return TryAggregateNumericArrayAsString(payload, arr => arr.Average(), out ncalcLiteral);
            case RuleContentType.ArraySumValue:
                return TryAggregateNumericArrayAsString(payload, arr => arr.Sum(), out ncalcLiteral);
            case RuleContentType.ArrayMaxValue:
                return TryAggregateNumericArrayAsString(payload, arr => arr.Max(), out ncalcLiteral);
            case RuleContentType.ArrayMinValue:
                return TryAggregateNumericArrayAsString(payload, arr => arr.Min(), out ncalcLiteral);
            case RuleContentType.StringCharacterCount:
                if (payload.Type == PayloadType.STRING && payload.String != null)
                {
                    ncalcLiteral = FormatNumber(payload.String.Length);
                    return true;
                }
                // For JSON, strings count their decoded characters; other kinds count their raw
                // JSON text, so 123 gives 3 and true gives 4.
                if (payload.Type == PayloadType.JSON
                    && !string.IsNullOrWhiteSpace(rule.PropertyName)
                    && TryGetJsonProperty(payload, rule.PropertyName, out var prop))
                {
                    string s = prop.ValueKind == JsonValueKind.String
                        ? prop.GetString() ?? string.Empty
                        : prop.GetRawText();
                    ncalcLiteral = FormatNumber(s.Length);
                    return true;
                }
                return false;
            case RuleContentType.ArrayLength:
                // A typed array on the payload takes precedence over PropertyName; an empty array
                // falls through to the JSON path.
                if (TryGetAnyArrayLength(payload, out int len))
                {
                    ncalcLiteral = FormatNumber(len);
                    return true;
                }
                if (payload.Type == PayloadType.JSON
                    && !string.IsNullOrWhiteSpace(rule.PropertyName)
                    && TryGetJsonProperty(payload, rule.PropertyName, out var arrEl)
                    && arrEl.ValueKind == JsonValueKind.Array)
                {
                    ncalcLiteral = FormatNumber(arrEl.GetArrayLength());
                    return true;
                }
                return false;
        }

        // Reached only for content types not handled above, which read like ItemValue.
        return TryGetItemValueAsString(rule, payload, out ncalcLiteral);
    }

    /// <summary>
    /// ItemValue: read the rule's component value from the payload. PropertyName
    /// (Payload JSON expressions) wins over the type-matched scalar slot if
    /// both are configured.
    /// </summary>
    private static bool TryGetItemValueAsString(AlarmRuleDataConfig rule, Payload payload, out string ncalcLiteral)
    {
        ncalcLiteral = null;

        // A configured PropertyName on a JSON payload is final: a missing path fails instead of
        // falling back to the raw JSON string.
        if (payload.Type == PayloadType.JSON && !string.IsNullOrWhiteSpace(rule.PropertyName))
        {
            if (!TryGetJsonProperty(payload, rule.PropertyName, out var prop))
                return false;
            return TryConvertJsonElementToNCalcLiteral(prop, out ncalcLiteral);
        }

        // ArrayIndex is tried before the top-level scalar; a negative or out-of-range index falls
        // through to the scalar read.
        if (TryGetScalarByArrayIndex(payload, rule.ArrayIndex, out object arrayScalar))
        {
            ncalcLiteral = FormatAsNCalcLiteral(arrayScalar);
            return true;
        }

        if (TryGetScalar(payload, out object scalar))
        {
            ncalcLiteral = FormatAsNCalcLiteral(scalar);
            return true;
        }

        return false;
    }

    private static bool TryAggregateNumericArrayAsString(
        Payload payload, Func<double[], double> aggregator, out string ncalcLiteral)
    {
        ncalcLiteral = null;
        if (!TryGetNumericArray(payload, out double[] arr)) return false;
        // Empty arrays fail rather than aggregate, since Average, Max and Min throw on an empty
        // sequence.
        if (arr.Length == 0) return false;
        ncalcLiteral = FormatNumber(aggregator(arr));
        return true;
    }

    /// <summary>
    /// Resolves a dotted JSON property path on a Payload of <see cref="PayloadType.JSON"/>.
    /// Path segments may include a bracketed numeric index (e.g. `status[0]` or
    /// `arr[1].foo`). Used for rules that apply a local expression against this
    /// payload alone (e.g. AllPayload with ItemValue + PropertyName).
    /// </summary>
    private static bool TryGetJsonProperty(Payload payload, string propertyPath, out JsonElement element)
    {
        element = default;
        if (payload.Type != PayloadType.JSON || string.IsNullOrWhiteSpace(payload.Json))
            return false;

        // Malformed JSON throws JsonException to the caller rather than returning false.
        using var doc = JsonDocument.Parse(payload.Json);
        if (!TryTraverseJsonPath(doc.RootElement, propertyPath, out element)) return false;
        // Cloned, so the element outlives the document, whose pooled buffers are returned here.
        element = element.Clone();
        return true;
    }

    private static bool TryTraverseJsonPath(JsonElement root, string path, out JsonElement result)
    {
        result = root;
        // Empty segments are dropped, so "a..b" reads like "a.b"; an empty path returns the root.
        foreach (string seg in path.Split('.', StringSplitOptions.RemoveEmptyEntries))
        {
            string name = seg;
            int? idx = null;
            int bracket = seg.IndexOf('[');
            // A segment like "[2]" has an empty name and indexes the current element directly. A
            // non-numeric index such as "x[a]" is ignored and only the name is looked up.
            if (bracket >= 0 && seg.EndsWith("]"))
            {
                name = seg.Substring(0, bracket);
                string numStr = seg.Substring(bracket + 1, seg.Length - bracket - 2);
                if (int.TryParse(numStr, out int parsed))
                    idx = parsed;
            }

            if (!string.IsNullOrEmpty(name))
            {
                if (result.ValueKind != JsonValueKind.Object || !result.TryGetProperty(name, out result))
                    return false;
            }

            if (idx.HasValue)
            {
                if (result.ValueKind != JsonValueKind.Array) return false;
                if (idx.Value < 0 || idx.Value >= result.GetArrayLength()) return false;
                // ElementAt walks the enumerator, so the cost grows with the index.
                result = result.EnumerateArray().ElementAt(idx.Value);
            }
        }
        return true;
    }

    private static bool TryConvertJsonElementToNCalcLiteral(JsonElement je, out string ncalcLiteral)
    {
        ncalcLiteral = null;
        switch (je.ValueKind)
        {
            case JsonValueKind.String:
                // Strings that parse as dates are normalised to round-trip "O" form, so every date
                // compares in one format.
                if (je.TryGetDateTime(out DateTime dt))
                    ncalcLiteral = QuoteString(dt.ToString("O", CultureInfo.InvariantCulture));
                else
                    ncalcLiteral = QuoteString(je.GetString() ?? string.Empty);
                return true;
            case JsonValueKind.Number:
                // Integers are kept exact as long text; only values outside Int64 fall back to
                // double.
                if (je.TryGetInt64(out long lng)) ncalcLiteral = FormatNumber(lng);
                else if (je.TryGetDouble(out double dbl)) ncalcLiteral = FormatNumber(dbl);
                else return false;
                return true;
            case JsonValueKind.True:
            case JsonValueKind.False:
                ncalcLiteral = je.GetBoolean() ? "true" : "false";
                return true;
            case JsonValueKind.Null:
            case JsonValueKind.Undefined:
                ncalcLiteral = "null";
                return true;
            case JsonValueKind.Object:
            case JsonValueKind.Array:
                // Objects and arrays compare as their raw JSON text, quoted.
                ncalcLiteral = QuoteString(je.GetRawText());
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Picks the scalar value at the given array index from whichever slot matches
    /// the payload's <see cref="PayloadType"/>. Index &lt; 0 returns false (use the
    /// top-level scalar instead). Used by ItemValue rules to plug a single element
    /// out of a batch payload into the comparison.
    /// </summary>
    private static bool TryGetScalarByArrayIndex(Payload payload, int index, out object value)
    {
        value = null;
        if (index < 0) return false;
        switch (payload.Type)
        {
            case PayloadType.BOOLEAN_ARRAY:
                if (payload.BooleanArray != null && index < payload.BooleanArray.Length) { value = payload.BooleanArray[index]; return true; }
                break;
            case PayloadType.INT64_ARRAY:
                if (payload.Int64Array != null && index < payload.Int64Array.Length) { value = payload.Int64Array[index]; return true; }
                // Narrower arrays are consulted only when the wider ones are null; a non-null but
                // too-short wider array still lets a narrower one answer.
                if (payload.Int32Array != null && index < payload.Int32Array.Length) { value = payload.Int32Array[index]; return true; }
                if (payload.Int16Array != null && index < payload.Int16Array.Length) { value = payload.Int16Array[index]; return true; }
                break;
            case PayloadType.UINT64_ARRAY:
                if (payload.UInt64Array != null && index < payload.UInt64Array.Length) { value = payload.UInt64Array[index]; return true; }
                if (payload.UInt32Array != null && index < payload.UInt32Array.Length) { value = payload.UInt32Array[index]; return true; }
                if (payload.UInt16Array != null && index < payload.UInt16Array.Length) { value = payload.UInt16Array[index]; return true; }
                if (payload.Uint8Array != null && index < payload.Uint8Array.Length) { value = payload.Uint8Array[index]; return true; }
                break;
            case PayloadType.DOUBLE_ARRAY:
                if (payload.DoubleArray != null && index < payload.DoubleArray.Length) { value = payload.DoubleArray[index]; return true; }
                if (payload.FloatArray != null && index < payload.FloatArray.Length) { value = payload.FloatArray[index]; return true; }
                break;
            case PayloadType.STRING_ARRAY:
                if (payload.StringArray != null && index < payload.StringArray.Length) { value = payload.StringArray[index]; return true; }
                break;
            case PayloadType.DATETIME_ARRAY:
                if (payload.DateTimeArray != null && index < payload.DateTimeArray.Length) { value = payload.DateTimeArray[index]; return true; }
                break;
        }
        return false;
    }

    /// <summary>
    /// Pulls a flat <c>double[]</c> view of a numeric array on the payload, regardless
    /// of which integer/float width the upstream Channel filled in. Mixed-precision
    /// arrays are widened to double for aggregation; values outside double's exact-int
    /// range (i.e. <c>|x| &gt; 2^53</c>) lose precision silently.
    /// </summary>
    private static bool TryGetNumericArray(Payload payload, out double[] arr)
    {
        arr = Array.Empty<double>();
        switch (payload.Type)
        {
            case PayloadType.DOUBLE_ARRAY:
                // Returns the payload's own array, not a copy; aggregators must not modify it.
                if (payload.DoubleArray != null) { arr = payload.DoubleArray; return true; }
                if (payload.FloatArray != null) { arr = payload.FloatArray.Select(f => (double)f).ToArray(); return true; }
                break;
            case PayloadType.INT64_ARRAY:
                if (payload.Int64Array != null) { arr = payload.Int64Array.Select(x => (double)x).ToArray(); return true; }
                if (payload.Int32Array != null) { arr = payload.Int32Array.Select(x => (double)x).ToArray(); return true; }
                if (payload.Int16Array != null) { arr = payload.Int16Array.Select(x => (double)x).ToArray(); return true; }
                break;
            case PayloadType.UINT64_ARRAY:
                if (payload.UInt64Array != null) { arr = payload.UInt64Array.Select(x => (double)x).ToArray(); return true; }
                if (payload.UInt32Array != null) { arr = payload.UInt32Array.Select(x => (double)x).ToArray(); return true; }
                if (payload.UInt16Array != null) { arr = payload.UInt16Array.Select(x => (double)x).ToArray(); return true; }
                if (payload.Uint8Array != null) { arr = payload.Uint8Array.Select(x => (double)x).ToArray(); return true; }
                break;
        }
        return false;
    }

    private static bool TryGetScalar(Payload payload, out object value)
    {
        value = null;
        switch (payload.Type)
        {
            case PayloadType.BOOLEAN:
                value = payload.Boolean;
                return payload.Boolean.HasValue;
            case PayloadType.INT64:
                // Each nullable is boxed so ?? can chain across differing types; the first
                // non-null width wins.
                value = payload.Int64 ?? (object)payload.Int32 ?? (object)payload.Int16;
                return value != null;
            case PayloadType.UINT64:
                value = payload.UInt64 ?? (object)payload.UInt32 ?? (object)payload.UInt16 ?? (object)payload.Uint8;
                return value != null;
            case PayloadType.DOUBLE:
                value = payload.Double ?? (object)payload.Float;
                return value != null;
            case PayloadType.STRING:
                value = payload.String;
                return payload.String != null;
            case PayloadType.DATETIME:
                value = payload.DateTime;
                return payload.DateTime.HasValue;
            case PayloadType.JSON:
                // A JSON payload without PropertyName is always readable, giving an empty string
                // when Json is null.
                value = payload.Json ?? string.Empty;
                return true;
        }
        return false;
    }

    /// <summary>
    /// Reads the currently-set array on the payload (whichever it is) and reports
    /// its length. Returns false if no array is present or all candidates are null.
    /// Used as a fallback for ArrayLength when PropertyName is empty.
    /// </summary>
    private static bool TryGetAnyArrayLength(Payload payload, out int length)
    {
        length = 0;
        switch (payload.Type)
        {
            case PayloadType.BOOLEAN_ARRAY:
                length = payload.BooleanArray?.Length ?? 0;
                break;
            case PayloadType.INT64_ARRAY:
                // Each ?. yields null when that array is absent, letting the chain fall to the
                // next width.
                length = payload.Int64Array?.Length
                      ?? payload.Int32Array?.Length
                      ?? payload.Int16Array?.Length
                      ?? 0;
                break;
            case PayloadType.UINT64_ARRAY:
                length = payload.UInt64Array?.Length
                      ?? payload.UInt32Array?.Length
                      ?? payload.UInt16Array?.Length
                      ?? payload.Uint8Array?.Length
                      ?? 0;
                break;
            case PayloadType.DOUBLE_ARRAY:
                length = payload.DoubleArray?.Length
                      ?? payload.FloatArray?.Length
                      ?? 0;
                break;
            case PayloadType.STRING_ARRAY:
                length = payload.StringArray?.Length ?? 0;
                break;
            case PayloadType.DATETIME_ARRAY:
                length = payload.DateTimeArray?.Length ?? 0;
                break;
            default:
                return false;
        }
        // Zero-length arrays report false so ArrayLength can try PropertyName instead.
        return length > 0;
    }

    /// <summary>
    /// Renders an arbitrary CLR scalar as an NCalc literal. Unknown types fall
    /// back to a single-quoted string via <see cref="object.ToString"/>.
    /// </summary>
    private static string FormatAsNCalcLiteral(object v)
    {
        switch (v)
        {
            case null:
                return "null";
            case bool b:
                return b ? "true" : "false";
            case sbyte:
            case short:
            case int:
            case long:
            case byte:
            case ushort:
            case uint:
            case ulong:
                // Invariant culture keeps a dot as the decimal separator regardless of the host
                // locale.
                return Convert.ToString(v, CultureInfo.InvariantCulture);
            case float:
            case double:
            case decimal:
                return Convert.ToString(v, CultureInfo.InvariantCulture);
            case DateTime dt:
                return QuoteString(dt.ToString("O", CultureInfo.InvariantCulture));
            default:
                // Strings land here and are quoted; types without a dedicated case become quoted
                // text of their ToString.
                return QuoteString(v.ToString() ?? string.Empty);
        }
    }

    /// <summary>
    /// Formats a number so NCalc parses it as a double. Uses the "G17"
    /// representation, which preserves full precision for IEEE 754 doubles.
    /// </summary>
    private static string FormatNumber(double d) => d.ToString("G17", CultureInfo.InvariantCulture);

    private static string FormatNumber(long l) => l.ToString(CultureInfo.InvariantCulture);

    private static string FormatNumber(int i) => i.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// Single-quotes a .NET string and doubles any embedded single quote.
    /// </summary>
    private static string QuoteString(string s)
    {
        // Doubling embedded quotes keeps a value such as O'Brien from ending the literal early: it
        // becomes 'O''Brien'.
        string escaped = s.Replace("'", "''");
        return "'" + escaped + "'";
    }
}
