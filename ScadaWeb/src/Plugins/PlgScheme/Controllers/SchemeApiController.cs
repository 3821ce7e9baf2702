/*
 * Returns the stored JSON of a scheme view, by its GUID, to authorized callers at
 * Api/Scheme/SchemeDocument. The view is read through IViewService. Any exception is logged
 * through the web context and turned into a Fail result.
 */
using ScadaWeb.Abstractions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Caching.Memory;

namespace Scada.Web.Plugins.PlgScheme.Controllers;

using Scada.Web.Lang;
using Scada.Web.Models;
using Scada.Web.Services;


[Authorize]
[ApiController]
[Route("Api/Scheme/[action]")]
public class SchemeApiController : ControllerBase
{
    private IWebContext _webContext;
    private IViewService _viewService;

    public SchemeApiController(IWebContext webContext, IUserContext userContext, IAuditLog auditLog,
        IWebInteraction webInteraction,
        IMemoryCache memoryCache, IViewService viewService, IAccessRightsControl accessRightsControl)
    {
        _webContext = webContext;
        _viewService = viewService;
    }
    
    /// <summary>
    /// 获取视图的详细配置文档
    /// </summary>
    /// <param name="viewId">视图唯一标识符(GUID格式)</param>
    /// <returns>成功时返回视图配置JSON字符串，失败时返回错误信息</returns>
    /// <remarks>
    /// 使用前需确保:
    /// 1. 用户已获得视图访问权限
    /// 2. 提供的viewId在数据库中存在
    /// 3. 服务端已配置正确的数据库上下文连接
    /// </remarks>
    [HttpGet]
    public ApiResult<string> SchemeDocument(Guid viewId)
    {
        try
        {
            // The null-forgiving operator has no effect at run time, so a view whose Json is null
            // yields a success with null data.
            return ApiResult<string>.Success(_viewService.GetView(viewId).Json!);
        }
        catch (Exception e)
        {
            // Any exception raised while loading the view is logged under the GetSchemeDocument
            // label and returned as a Fail result with its message instead of escaping the action.
            _webContext.Log.WriteError(ScadaUtils.BuildErrorMessage(e, WebPhrases.ErrorInWebApi, "GetSchemeDocument"));
            return ApiResult<string>.Fail(e.Message);
        }
    }
}
