/*
 * Loads web settings once, in the constructor, from a JSON file in the application's config
 * directory. Property names match case-insensitively, and enums are read from their string names.
 */
using Scada.Web.Settings;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Scada.Web.Services
{
    public class WebConfigService
    {
        public readonly WebSetting WebConfig;

        public WebConfigService(IWebContext context)
        {
            // 1. 读取 JSON 配置
            var json = File.ReadAllText(Path.Combine(context.AppDirs.ConfigDir,
                                                     "BridavelApplictionOptionConfig.json"));
            var opt = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            opt.Converters.Add(new JsonStringEnumConverter());

            // A JSON literal null yields a default WebSetting. A missing file or malformed JSON
            // throws, so construction fails.
            WebConfig = JsonSerializer.Deserialize<WebSetting>(json, opt) ?? new WebSetting();


        }
    }
}
