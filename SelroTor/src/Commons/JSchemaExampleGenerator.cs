/*
 * Builds a sample JSON document from JSON Schema text, and passes JSON text through
 * JsonTypeNormalizer against a schema. Both public methods report failure through ref parameters
 * rather than by throwing. Each parses the schema synchronously by blocking on the NJsonSchema
 * loader. The schema is then either walked recursively to fill empty defaults or handed to the
 * normalizer with the input text.
 */
using NJsonSchema;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SelroTor.Commons
{
    public class JSchemaExampleGenerator
    {
        /// <summary>
        /// On success this returns indented JSON and sets error to false. On any exception error
        /// becomes true and the returned string is a prefixed message, not JSON, so callers must
        /// check error before using the text.
        /// </summary>
        public static string GenerateJsonDataFromSchema(string schemaText,ref bool error ) 
        {
            try
            {
                var schema = NJsonSchema.JsonSchema.FromJsonAsync(schemaText).GetAwaiter();
               var node= GenerateDefaults(schema.GetResult());
                    var options = new JsonSerializerOptions
                    {
                        WriteIndented = true
                    };
                    string Finaljson = JsonSerializer.Serialize(node, options);
                error = false;
                return Finaljson;

            }
            catch (Exception ex) 
            {
                error=true;
                return "生成Json异常: " + ex.Message;
            }

        }
        /// <summary>
        /// 根据schema生成,属性默认值
        /// </summary>
        /// <param name="schema"></param>
        /// <returns></returns>
        private static JsonNode GenerateDefaults(JsonSchema schema)
        {
            // The checks run in this order, so a type listing both object and string yields an
            // object, and one listing integer and number yields 0 rather than 0.0. A null schema
            // fails every check and reaches the final null.
            if (schema?.Type.HasFlag(JsonObjectType.Object) == true)
            {
               
                    var obj = new JsonObject();
                    foreach (var prop in schema.Properties.Keys)
                    {
                        // Each property is filled from its own subschema, or the definition it
                        // references, recursively, so nested objects get nested defaults.
                        if (schema.Properties.TryGetValue(prop, out var subSchema))
                        {
                            obj[prop] = GenerateDefaults(subSchema.ActualSchema);
                        }
                    }
                return obj;
            }
            else if (schema?.Type.HasFlag (JsonObjectType.Array) ==true)
            {
                // Item schemas are not consulted, so every array is empty and no sample element is
                // generated.
                return new JsonArray();
                
            }
            else if (schema?.Type.HasFlag(JsonObjectType.String) == true)
                return JsonValue.Create("");
            else if (schema?.Type.HasFlag(JsonObjectType.Integer) == true)
                return JsonValue.Create(0);
            else if (schema?.Type.HasFlag(JsonObjectType.Number) == true)
                return JsonValue.Create(0.0);
            else if (schema?.Type.HasFlag(JsonObjectType.Boolean) == true)
                return JsonValue.Create(false);

            // This is reached for a type that is none of the above, such as null-only or untyped.
            // A property with such a schema ends up in its parent object as a JSON null.
            return null;
        }

        /// <summary>
        /// Json数据归一化,将所有Josn数据按照规则类型,进行归一化处理
        /// </summary>
        /// <param name="jsonString"></param>
        /// <param name="schemaText"></param>
        /// <param name="error"></param>
        /// <param name="NormalizerJsonStr"></param>
        /// <returns></returns>
        public static bool JsonNormalizer(string jsonString,string schemaText, ref string error,ref string NormalizerJsonStr)
        {
            try
            {
                // error is written only on failure, so on success it keeps whatever the caller
                // passed in. NormalizerJsonStr receives the normalized text, or is emptied on
                // failure.
                var schema = NJsonSchema.JsonSchema.FromJsonAsync(schemaText).
                    GetAwaiter().GetResult();
                var json = JsonTypeNormalizer.NormalizeJsonText(jsonString, schema);
                NormalizerJsonStr = json;
            }
            catch (System.Text.Json.JsonException ex)
            {
                error = "JSON 解析失败：" + ex.Message;
                NormalizerJsonStr = string.Empty;
                return false;
            }
            catch (Exception ex)
            {
                error = "归一化异常：" + ex.Message;
                NormalizerJsonStr = string.Empty;
                return false;
            }
            return true;
        }
    }
}
