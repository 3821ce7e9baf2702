/*
 * Returns user-facing data for the web client: the view tree from IViewService and user profiles.
 * A profile is taken either from the current request's user context or, by id, from the cached
 * static user table with IWebInteraction as the fallback. Both paths build the response through
 * GetUserProfile. That method compares the requested user with the context user to decide whether
 * a time zone can be shown.
 */
using DataBaseStorage;
using ScadaWeb.Abstractions;
using Scada.Data.Entities;
using Scada.Web.Dto.View;
using Scada.Web.Models;
using Scada.Web.Models.Users;
using Scada.Web.Services;

namespace Scada.Web.Controllers;

[ApiController]
[Route("Api/[Controller]/[action]")]
public class UserApiController : ControllerBase
{
    private IUserContext _userContext;
    private IWebInteraction _webInteraction;
    private IViewService _viewService;
    private StaticDataContext _staticData;

    public UserApiController(IUserContext userContext, IWebContext webContext, IWebInteraction webInteraction,
        IViewService viewService, StaticDataContext staticData)
    {
        _userContext = userContext;
        _webInteraction = webInteraction;
        _viewService = viewService;
        _staticData = staticData;
    }

    /// <summary>
    /// 获取视图的树形节点结构
    /// </summary>
    /// <returns>包含视图节点信息的ApiResult响应</returns>
    [HttpGet]
    public async Task<ApiResult<IEnumerable<ViewNodeDto>>> ViewNodes()
    {
        // The node list comes from a synchronous service call and is wrapped without any awaited
        // work.
        return ApiResult<IEnumerable<ViewNodeDto>>.Success(_viewService.GetNodes());
    }

    /// <summary>
    /// 获取当前用户的账户信息
    /// </summary>
    /// <returns>用户账户信息对象</returns>
    [HttpGet]
    public Task<ApiResult<UserProfileResponse>> Profile()
    {
        // With no resolved user entity on the context, the request fails with a message instead of
        // returning an empty profile.
        if (!(_userContext.UserEntity is { } userEntity))
        {
            return Task.FromResult(ApiResult<UserProfileResponse>.Fail("not find user"));
        }

        return Task.FromResult(ApiResult<UserProfileResponse>.Success(GetUserProfile(userEntity)));
    }

    [HttpGet]
    public Task<ApiResult<UserProfileResponse>> ProfileById([FromQuery] int id)
    {
        // The in-memory static user table is checked first; IWebInteraction is only queried when
        // no cached user has this ID, and null from both gives the Fail result.
        var user = _staticData.User.FirstOrDefault(x => x.ID == id) ?? _webInteraction.GetUserByID(id);
        if (user is null)
        {
            return Task.FromResult(ApiResult<UserProfileResponse>.Fail($"not find user id by {id}"));
        }
        
        return Task.FromResult(ApiResult<UserProfileResponse>.Success(GetUserProfile(user)));
    }

    /// <summary>
    /// 根据User实体构建UserProfile对象
    /// </summary>
    /// <param name="userEntity">用户实体对象</param>
    /// <returns>包含用户配置信息的UserProfile对象</returns>
    private UserProfileResponse GetUserProfile(User userEntity)
    {
        // RoleName is always empty. The time zone is known only for the logged-in user: as user 5,
        // the profile for id 5 shows the context time zone's display name, while id 7 shows the
        // undefined sign.
        return new UserProfileResponse
        {
            UserID = userEntity.ID,
            RoleName = "",
            Username = userEntity.Name,
            TimeZone = userEntity.ID == _userContext.UserEntity?.ID ? _userContext.TimeZone.DisplayName : Scada.Lang.CommonPhrases.UndefinedSign
        };
    }
}
