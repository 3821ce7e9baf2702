/*
 * Adjusts Swagger generation in three steps. Operations are grouped by their TagsAttribute or by
 * controller name. One v1 document is declared. A Bearer scheme read from the Authorization header
 * is defined and then required for every operation, so the Swagger UI sends the entered token with
 * each call.
 */
namespace Scada.Web.Extensions;

public static class SwaggerExt
{
    /// <summary>
    /// 配置Swagger选项以更好地生成和展示API文档。
    /// </summary>
    /// <param name="option">SwaggerGenOptions的实例，用于配置Swagger生成行为。</param>
    /// <remarks>
    /// 此方法通过自定义SwaggerGenOptions，实现了以下功能：
    /// - 将API操作组织到Swagger的标签（Tags）下，以便于导航和理解。
    /// - 定义了OpenAPI规范中的一个安全方案，使用Authorization令牌进行身份验证。
    /// - 添加了一个安全需求，强制所有调用此API的客户端都需要提供有效的JWT令牌。
    /// </remarks>
    public static void ConfigureSettings(this Swashbuckle.AspNetCore.SwaggerGen.SwaggerGenOptions option)
    {
        //swagger创建header选择
        option.TagActionsBy(api =>
        {
            // 步骤1：获取 TagsAttribute 的参数值（示例取第一个 Tag）
            var tagsValue = api.ActionDescriptor.EndpointMetadata
                .OfType<Microsoft.AspNetCore.Http.TagsAttribute>()
                .Select(attr => attr.Tags)
                .FirstOrDefault();

            // 步骤2：判断是否存在可用的 Tag 值
            if (tagsValue != null && tagsValue.Any())
            {
                // Only the first TagsAttribute is read, but all its tags apply: an action tagged
                // with Alarms and Admin appears under both groups.
                return [..tagsValue];
            }

            // 步骤3：若无 Tag 值，返回 Controller名称 作为回退分组
            return new List<string> { api.ActionDescriptor.RouteValues["controller"]! };
        });

        // The "v1" document name is the key under which Swagger serves this definition.
        option.SwaggerDoc("v1", new Microsoft.OpenApi.Models.OpenApiInfo
        {
            Title = "Bridavel Api",
            Version = "v1",
        });
        // Because the scheme type is ApiKey, the UI sends the entered text as the Authorization
        // value exactly as typed, which is why the description asks for the Bearer prefix.
        option.AddSecurityDefinition("Bearer", new Microsoft.OpenApi.Models.OpenApiSecurityScheme
        {
            Description = "请输入正确的Token格式： Bearer [token]",
            Name = "Authorization",
            In = Microsoft.OpenApi.Models.ParameterLocation.Header,
            Type = Microsoft.OpenApi.Models.SecuritySchemeType.ApiKey,
            BearerFormat = "JWT",
            Scheme = "Bearer"
        });
        option.AddSecurityRequirement(new Microsoft.OpenApi.Models.OpenApiSecurityRequirement
        { 
            [new Microsoft.OpenApi.Models.OpenApiSecurityScheme
            {
                // The Id must equal the name given to AddSecurityDefinition above, or the
                // requirement points at no defined scheme.
                Reference = new Microsoft.OpenApi.Models.OpenApiReference { Type = Microsoft.OpenApi.Models.ReferenceType.SecurityScheme, Id = "Bearer" } 
            }] = Array.Empty<string>()
        });
    }
}
