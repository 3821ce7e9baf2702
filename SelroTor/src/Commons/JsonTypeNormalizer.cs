/*
 * Rewrites JSON text so its values take the types a JSON Schema describes, walking the schema and
 * the node tree together. Where the schema asks for another type, strings are coerced to enum
 * values, booleans, integers, numbers, nulls or arrays, and date and time strings are rewritten in
 * a fixed form. Objects and arrays are rebuilt as new nodes, and a node still attached to a parent
 * is deep-cloned before being attached elsewhere. Values that cannot be converted are left as they
 * are, for a later schema validation to report.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using NJsonSchema;
using NJsonSchema.Validation;

namespace SelroTor.Commons
{
    public static class JsonTypeNormalizer
    {

        public static string NormalizeJsonText(string jsonText, JsonSchema schema, bool overwriteInput = false)
        {
            var root = JsonNode.Parse(jsonText);
            var normalized = NormalizeNode(schema, root);
            return JsonSerializer.Serialize(normalized, new JsonSerializerOptions { WriteIndented = true });
        }

        public static JsonNode NormalizeNode(JsonSchema schema, JsonNode node)
        {
            // Without a schema the node is returned unchanged, so the recursion stops wherever the
            // schema stops.
            if (schema == null) return node;
            // A reference such as {"$ref":"#/definitions/X"} has no type of its own, so the schema
            // it names is used.
            schema = schema.ActualSchema;

            // 处理 anyOf/oneOf 中的候选类型，优先尝试匹配
            var subSchemas = schema.OneOf?.Count > 0 ? schema.OneOf :
                             schema.AnyOf?.Count > 0 ? schema.AnyOf : null;

            // oneOf takes precedence over anyOf. Each branch is tried on a deep clone so a failed
            // attempt leaves node untouched, and the first branch whose result validates against
            // that branch wins. Branches that throw, yield null or fail validation are skipped.
            // Example: with branches integer then string, the input "7" becomes 7 and passes the
            // integer branch.
            if (subSchemas != null)
            {
                foreach (var sub in subSchemas)
                {
                    JsonNode candidate = null;
                    try { candidate = NormalizeNode(sub, node?.DeepClone()); } catch { continue; }
                    if (candidate != null)
                    {
                        try
                        {
                            var s = candidate.ToJsonString();
                            var errs = sub.Validate(s);
                            if (!errs.Any()) return candidate;
                        }
                        catch { /* ignore and try next */ }
                    }
                }
                // 若都不匹配，继续按基础类型处理（相当于默认回退）
            }

            var nt = schema.Type;

            // 空处理（null）
            if (node == null)
            {
                // A null node comes back as null whatever the schema allows, and no default is
                // supplied.
                if (nt.HasFlag(JsonObjectType.Null)) return null;
                if (schema.IsNullableRaw()) return null;
                return null;
            }

            // 对象
            if (nt.HasFlag(JsonObjectType.Object))
            {
                // A string holding object JSON is parsed and used as the source; any other
                // non-object is returned as it is.
                JsonObject source = node as JsonObject ?? TryParseAsObject(node);
                // 若无法作为 object 解析，尝试返回 node（交给 validator 指示）
                if (source == null) return node;

                var result = new JsonObject();

                // 根据 schema.Properties 归一化每个属性
                if (schema.Properties != null)
                {
                    // Declared properties missing from the input are not added, and one present as
                    // JSON null stays in the result as null. Example: {"age":"5"} with age typed
                    // integer gives {"age":5}.
                    foreach (var propName in schema.Properties.Keys.ToList())
                    {
                        var propSchema = schema.Properties[propName];
                        if (source.TryGetPropertyValue(propName, out var existing))
                        {
                            var normalizedChild = NormalizeNode(propSchema, existing);
                            // The normalized child may still be the node attached to source, so it
                            // is cloned rather than moved.
                            result[propName] = CloneIfHasParent(normalizedChild);
                        }
                    }
                }

                // 处理 additionalProperties（若 schema 提供）
                if (schema.AdditionalPropertiesSchema != null)
                {
                    var addSchema = schema.AdditionalPropertiesSchema;
                    foreach (var kv in source)
                    {
                        if (schema.Properties?.ContainsKey(kv.Key) == true) continue;
                        var normalized = NormalizeNode(addSchema, kv.Value);
                        result[kv.Key] = CloneIfHasParent(normalized);
                    }
                }
                else
                {
                    // 未提供 additionalProperties 时，原样复制未知键
                    foreach (var kv in source)
                    {
                        // Undeclared keys are copied unchanged, so whether they are allowed is
                        // left to validation.
                        if (schema.Properties?.ContainsKey(kv.Key) != true)
                        {
                            result[kv.Key] = CloneIfHasParent(kv.Value);
                        }
                    }
                }

                return result;
            }

            // 数组
            if (nt.HasFlag(JsonObjectType.Array))
            {
                JsonArray sourceArr = node as JsonArray;
                // 若不是数组但是字符串且像数组（"[1,2,3]"），尝试解析
                if (sourceArr == null && node is JsonValue sv && sv.TryGetValue(out string s))
                {
                    sourceArr = TryParseAsArrayFromString(s);
                }
                if (sourceArr == null) return node;

                var outArr = new JsonArray();

                // For tuple-style items only the first item schema is used, and it is applied to
                // every element. Example: "1, 2,3" with integer items is split into "1", "2" and
                // "3", and each becomes a long, giving [1,2,3].
                var itemSchema = schema.Item ?? schema.Items?.FirstOrDefault();
                if (itemSchema != null)
                {
                    foreach (var item in sourceArr)
                    {
                        var normalized = NormalizeNode(itemSchema, item);
                        outArr.Add(CloneIfHasParent(normalized));
                    }
                }
                else
                {
                    // 没有 items 模式：保持原样，但复制元素
                    foreach (var it in sourceArr)
                        outArr.Add(CloneIfHasParent(it));
                }

                return outArr;
            }

            // 标量类型（string, integer, number, boolean）
            // 若 node 是字符串类型的 JsonValue，尝试根据 schema 进行类型转换
            if (node is JsonValue jv && jv.TryGetValue(out string raw))
            {
                // 1) enum 精确匹配
                if (schema.Enumeration != null && schema.Enumeration.Count > 0)
                {
                    // Enum values that are neither string, number nor boolean are turned into text;
                    // a boolean is matched by its text, so true matches only "True", and stays a boolean.
                    var candidates = schema.Enumeration.Select(e => (object)(e is string ? (string)e : (e is bool || e is int || e is long || e is double || e is decimal) ? e : e?.ToString()))
                        .FirstOrDefault(ev => IsEnumMatch(ev, raw));
                    // A match returns the enum member itself with its own type, so an integer
                    // member matched by the text "2" is written back as a number.
                    if (candidates != null)
                        return ToJsonValue(candidates);
                }

                // 2) 根据类型进行转换
                if (nt.HasFlag(JsonObjectType.Boolean) && TryParseBool(raw, out bool b))
                    return JsonValue.Create(b);

                // Booleans are tried first, so with type [boolean, integer] the text "1" becomes
                // true, not 1. For integers, "4.0" is accepted through the double path and becomes
                // 4. "4.5" is not integral and falls through to the number step.
                if (nt.HasFlag(JsonObjectType.Integer))
                {
                    if (long.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out var lng))
                        return JsonValue.Create(lng);
                    // 某些 schema 定义 integer 但传入 "4.0"
                    if (double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) && Math.Abs(d - Math.Round(d)) < 1e-12)
                        return JsonValue.Create((long)Math.Round(d));
                }

                // Parsing uses the invariant culture and allows an exponent and a decimal point
                // but no thousands separator, so "1e3" gives 1000 while "1,000" stays a string.
                if (nt.HasFlag(JsonObjectType.Number))
                {
                    if (double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out var d))
                        return JsonValue.Create(d);
                }

                // 3) 处理 null 的字符串表示
                if ((nt.HasFlag(JsonObjectType.Null) || schema.IsNullableRaw()) &&
                    (string.Equals(raw, "null", StringComparison.OrdinalIgnoreCase) || raw == ""))
                {
                    // This step comes before the string step, so with type [string, null] an empty
                    // string, or "null" in any casing, becomes JSON null rather than staying text.
                    return null;
                }

                // 4) 根据 format 做简单规范化（date-time, date 等）
                if (nt.HasFlag(JsonObjectType.String))
                {
                    // Only the date-time, date and time formats are rewritten; other formats, and
                    // text that does not parse, keep the string unchanged.
                    var normalizedStr = NormalizeStringByFormat(raw, schema.Format);
                    return JsonValue.Create(normalizedStr);
                }

                // 5) 若目标是 object 或 array 而现在是字符串，尝试解析
                if (nt.HasFlag(JsonObjectType.Object))
                {
                    var parsed = TryParseAsObject(jv);
                    if (parsed != null) return parsed;
                }
                if (nt.HasFlag(JsonObjectType.Array))
                {
                    var parsedArr = TryParseAsArrayFromString(raw);
                    if (parsedArr != null) return parsedArr;
                }
            }

           
            // A value that no step converts, such as "abc" under an integer type, is returned for
            // the validator to report. The parsed root has no parent and is returned itself.
            return CloneIfHasParent(node);
        }

        private static JsonNode CloneIfHasParent(JsonNode node)
        {
            // Parentless nodes, such as freshly built results or the parsed root, are reused
            // without copying.
            if (node == null) return null;
            // 如果节点已经有 parent，复制以避免不能重复挂载
            return node.Parent != null ? node.DeepClone() : node;
        }

        private static JsonObject TryParseAsObject(JsonNode node)
        {
            if (node is JsonObject o) return o;
            // Only a string value is tried; malformed text, or text that parses to something other
            // than an object, yields null.
            if (node is JsonValue jv && jv.TryGetValue(out string s))
            {
                try
                {
                    return JsonNode.Parse(s) as JsonObject;
                }
                catch
                {
                    // ignore
                }
            }
            return null;
        }

        private static JsonArray TryParseAsArrayFromString(string s)
        {
            try
            {
                // Text that is not a JSON array but contains a comma is split instead, and text
                // with neither gives null. Example: "a, b,,c" gives ["a","b","c"], because entries
                // are trimmed and empty ones dropped. The elements are always strings, left for
                // the item schema to convert.
                var parsed = JsonNode.Parse(s);
                if (parsed is JsonArray arr) return arr;
            }
            catch
            {
                // ignore
            }
            // 字符串形如 "1,2,3" 时按逗号分割
            if (s.Contains(','))
            {
                // 粗略分割并包装为 JsonArray（供调用者选择）
                var parts = s.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                var arr = new JsonArray();
                foreach (var p in parts) arr.Add(JsonValue.Create(p));
                return arr;
            }
            return null;
        }

        private static string NormalizeStringByFormat(string s, string format)
        {
            if (string.IsNullOrWhiteSpace(format)) return s;
            // 简易处理 date-time / date / time
            if (string.Equals(format, "date-time", StringComparison.OrdinalIgnoreCase))
            {
                // The value is shifted to UTC and written in round-trip form. An input with offset
                // +08:00 therefore comes out eight hours earlier, ending in +00:00 with seven
                // fraction digits.
                if (DateTimeOffset.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var dto))
                    return dto.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture);
            }
            else if (string.Equals(format, "date", StringComparison.OrdinalIgnoreCase))
            {
                // Any time part is dropped, leaving only year-month-day as written, whatever the
                // offset and the local zone.
                if (DateTimeOffset.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d))
                    return d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            }
            else if (string.Equals(format, "time", StringComparison.OrdinalIgnoreCase))
            {
                // The constant format pads the parts, so "8:5" becomes "08:05:00".
                if (TimeSpan.TryParse(s, CultureInfo.InvariantCulture, out var t))
                    return t.ToString("c", CultureInfo.InvariantCulture);
            }
            return s;
        }

        private static bool TryParseBool(string s, out bool b)
        {
            // bool.TryParse accepts true and false in any casing. To these are added 1 and 0, and
            // yes and no in any casing; other text such as "on" is rejected.
            if (bool.TryParse(s, out b)) return true;
            if (string.Equals(s, "1")) { b = true; return true; }
            if (string.Equals(s, "0")) { b = false; return true; }
            if (string.Equals(s, "yes", StringComparison.OrdinalIgnoreCase)) { b = true; return true; }
            if (string.Equals(s, "no", StringComparison.OrdinalIgnoreCase)) { b = false; return true; }
            b = false;
            return false;
        }

        private static bool IsEnumMatch(object enumVal, string input)
        {
            if (enumVal == null) return false;
            // Text members match only exactly, case included, so "red" does not match "Red".
            if (enumVal is string es) return string.Equals(es, input, StringComparison.Ordinal);
            if (enumVal is long || enumVal is int)
            {
                // Integer members also match numerically equal decimal text, so "2.0" matches 2.
                // Non-numeric text falls through to the text comparison below.
                if (long.TryParse(input, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l))
                    return Convert.ToInt64(enumVal, CultureInfo.InvariantCulture) == l;
                if (double.TryParse(input, NumberStyles.Float, CultureInfo.InvariantCulture, out var dd))
                    return Math.Abs(dd - Convert.ToDouble(enumVal, CultureInfo.InvariantCulture)) < 1e-12;
            }
            // 其他类型直接字符串比较
            return string.Equals(enumVal.ToString(), input, StringComparison.Ordinal);
        }

        /// <summary>
        /// Turns the chosen enum member into a typed JSON value; null stays null and any other type
        /// is written as its text.
        /// </summary>
        private static JsonNode ToJsonValue(object value)
        {
            return value switch
            {
                null => null,
                string s => JsonValue.Create(s),
                bool bo => JsonValue.Create(bo),
                int i => JsonValue.Create(i),
                long l => JsonValue.Create(l),
                double d => JsonValue.Create(d),
                decimal m => JsonValue.Create(m),
                _ => JsonValue.Create(value.ToString())
            };
        }

        /// <summary>
        /// Its result changes the outcome only in the scalar step, where it lets "null" or an empty
        /// string become JSON null.
        /// </summary>
        private static bool IsNullableRaw(this JsonSchema schema)
        {
            // type 含 Null，或在 JsonSchema / OpenApi3 下可空
            if (schema.Type.HasFlag(JsonObjectType.Null)) return true;
            return schema.IsNullable(SchemaType.JsonSchema) || schema.IsNullable(SchemaType.OpenApi3);
        }
    }
}
