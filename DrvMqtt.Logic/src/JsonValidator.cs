using Newtonsoft.Json.Linq;
using NJsonSchema;
using System.Text.Json;

/// <summary>
/// Checks a System.Text.Json element against a JSON Schema by round-tripping it through its raw
/// text.
/// </summary>
public static class JsonValidator
{
    /// <summary>
    /// 校验器
    /// </summary>
    /// <param name="element">请求数据</param>
    /// <param name="schemaJson">请求模板定义</param>
    public static bool Validate(JsonElement element, string schemaJson)
    {
        try
        {
            // A JSON array or scalar at the root makes JObject.Parse throw, and that is reported
            // as invalid.
            string jsonString = element.GetRawText();

            // 解析JSON Schema
            JsonSchema schema = JsonSchema.FromJsonAsync(schemaJson).GetAwaiter().GetResult();

            // 解析要验证的JSON
            JObject data = JObject.Parse(jsonString);

            // 执行验证
            var messages = schema.Validate(data);
            bool isValid = messages.Count == 0;

            if (!isValid)
            {
                Console.WriteLine("JSON 校验失败：");
                foreach (var message in messages)
                {
                    Console.WriteLine(message);
                }
            }

            return isValid;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"校验过程中出错: {ex.Message}");
            // A bad schema or any parse error returns false, so callers treat it the same as a
            // failed validation.
            return false;
        }
    }
}
