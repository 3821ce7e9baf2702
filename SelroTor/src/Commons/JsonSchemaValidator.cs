/*
 * Checks JSON text against a JSON Schema in three ways. The first validates only the schema's
 * required top-level properties, the second scans for top-level null values, and the third
 * validates after the input has been type-normalized by JsonTypeNormalizer. The validating methods
 * turn each NJsonSchema error into one line giving its path, kind and message. They report failure
 * as a false result with text in the ref error argument instead of throwing.
 */
using NJsonSchema;
using NJsonSchema.Validation;
using Newtonsoft.Json.Linq;
using System.Text;

namespace SelroTor.Commons
{
    public class JsonSchemaValidator
    {
        /// <summary>
        /// 根据路径进行JSON结构校验
        /// </summary>
        /// <param name="jsonString">Json字符串</param>
        /// <param name="schemaText">JsonSchema字符串</param>
        /// <param name="error">错误信息</param>
        /// <returns></returns>
        public static bool ValidatePathAndKind(string jsonString,string schemaText,ref string error)
        {

            try
            {
                // Only top-level keys named in the schema's required list are copied into the
                // checked object, using an exact, case-sensitive match, so optional properties are
                // never validated. Example: input {"a":1,"b":"x"} with required ["a"] is checked
                // as {"a":1}, so a wrong type on b passes, while a missing a is still reported.
                var schema = NJsonSchema.JsonSchema.FromJsonAsync(schemaText).GetAwaiter().GetResult();
    
                // Input whose root is not an object fails here and is reported through the
                // JSON-parse branch.
                var commonJson = JObject.Parse(jsonString);
                //只保留 schema 中必填的属性

                var newJson = new JObject();
                foreach (var item in commonJson)
                {
                    var requiredName=schema.RequiredProperties.Where(x=>x.Equals(item.Key)).FirstOrDefault();
                    if(requiredName!=null)
                    {
                        newJson.Add(item.Key, item.Value);
                    }
                }




                var errors = schema.Validate(newJson.ToString());
                if (!errors.Any()) return true;

                var sb = new StringBuilder().AppendLine("校验未通过：");
                foreach (var e in errors)
                {
                    sb.Append("- 路径: ").Append(e.Path)
                      .Append(" | 规则: ").Append(e.Kind)
                      .Append(" | 信息: ").AppendLine(e.ToString());
                }
                error = sb.ToString();
                return false;
            }
            catch (Newtonsoft.Json.JsonException jex)
            {
                error = "JSON 解析失败：" + jex.Message;
                return false;
            }
            catch (Exception ex)
            {
                error = "校验异常：" + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 校验是否存在为空的Json数据
        /// </summary>
        /// <param name="jsonData"></param>
        /// <param name="errorItemName"></param>
        /// <returns></returns>
        public static bool ValidateValue(string jsonData, ref string errorItemName)
        {
            // Only top-level values are checked, and only JSON null counts as empty, so an empty
            // string or a null nested inside an object passes. The first null key found is
            // reported. Parse errors are not caught here and reach the caller.
            var jsonObject = JObject.Parse(jsonData);
            foreach (var item in jsonObject)
            {
                if (item.Value==null || item.Value.Type == JTokenType.Null)
                {
                    errorItemName = item.Key;
                    return false;
                }
            }
            return true;
        }

        public static bool NormalizerValidate (string jsonString, string schemaText, ref string error)
        {
            try
            {

                var schema = NJsonSchema.JsonSchema.FromJsonAsync
                    (schemaText).GetAwaiter().GetResult();
                // Validation runs on the normalized text, so a string like "5" under an integer
                // property passes here although a direct validation would reject it.
                var json = JsonTypeNormalizer.NormalizeJsonText(jsonString, schema);
                var errors = schema.Validate(json);
                if (!errors.Any()) return true;

                var sb = new StringBuilder().AppendLine("归一化后仍存在校验问题：");
                foreach (var e in errors)
                {
                    sb.Append("- 路径: ").Append(e.Path)
                      .Append(" | 规则: ").Append(e.Kind)
                      .Append(" | 信息: ").AppendLine(e.ToString());
                }
                error = sb.ToString();
                return false;
            }
            catch (Newtonsoft.Json.JsonException jex)
            {
                error = "JSON 解析失败：" + jex.Message;
                return false;
            }
            catch (Exception ex)
            {
                error = "归一化异常：" + ex.Message;
                return false;
            }
        }
    }
}
