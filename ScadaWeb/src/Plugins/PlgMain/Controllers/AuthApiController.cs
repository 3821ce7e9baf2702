/*
 * Provides login, token refresh and logout at Api/Auth. The controller requires authorization, but
 * Login and Refresh allow anonymous callers so that a token can be obtained or renewed.
 * ILoginService does the token work. Logout also passes the ended session id to every registered
 * ISessionLogoutService so that each can release its own resources. Failures are logged through
 * the web context and returned as Fail results carrying the exception message. Refresh and Logout
 * let UnauthorizedAccessException propagate.
 */
using ScadaWeb.Abstractions;
using ScadaWeb.Abstractions.LiveData;

namespace Scada.Web.Plugins.PlgMain.Controllers;

using Scada.Web.Lang;
using Microsoft.AspNetCore.Authorization;
using Scada.Web.Models;
using Scada.Web.Models.Login;
using Scada.Web.Services;


[ApiController]
[Authorize]
[Route("Api/Auth/[action]")]
public class AuthApiController : ControllerBase
{
    private IWebContext _webContext;
    private ILoginService _loginService;

    /// <summary>
    /// Holds every ISessionLogoutService registered in the container; each is notified on logout in
    /// enumeration order.
    /// </summary>
    private IEnumerable<ISessionLogoutService> _logoutServices;

    public AuthApiController(IWebContext webContext, ILoginService loginService,
        IEnumerable<ISessionLogoutService> logoutServices)
    {
        _webContext = webContext;
        _loginService = loginService;
        _logoutServices = logoutServices;
    }

    /// <summary>
    /// 用户登录
    /// </summary>
    /// <param name="credentialsDTO">用户名和密码</param>
    [HttpPost]
    [AllowAnonymous]
    public async Task<ApiResult<string>> Login([FromBody] CredentialsDTO credentialsDTO)
    {
        try
        {
            // The returned token string becomes the success payload.
            return ApiResult<string>.Success(await _loginService.LoginAsync(credentialsDTO.Username, credentialsDTO.Password));
        }
        catch (Exception ex)
        {
            // Login has no separate catch for UnauthorizedAccessException, so every failure,
            // including rejected credentials, becomes a Fail result with the exception's message.
            _webContext.Log.WriteError(ScadaUtils.BuildErrorMessage(ex, WebPhrases.ErrorInWebApi, "Login"));
            return ApiResult<string>.Fail(ex.Message);
        }
    }

    /// <summary>
    /// 传空数据刷新Token
    /// </summary>
    [HttpPost]
    [AllowAnonymous]
    public async Task<ApiResult<string>> Refresh()
    {
        try
        {
            return ApiResult<string>.Success(await _loginService.RefreshAsync());
        }
        catch (UnauthorizedAccessException)
        {
            // Rethrown so an authorization failure leaves the action as an exception rather than a
            // Fail result.
            throw;
        }
        catch (Exception ex)
        {
            _webContext.Log.WriteError(ScadaUtils.BuildErrorMessage(ex, WebPhrases.ErrorInWebApi, "Refresh"));
            return ApiResult<string>.Fail(ex.Message);
        }
    }

    /// <summary>
    /// 用户登出接口，处理用户注销并清理会话资源
    /// </summary>
    /// <returns>登出操作的执行结果</returns>
    /// <exception cref="UnauthorizedAccessException">未授权访问异常</exception>
    [HttpPost]
    public async Task<ApiResult> Logout()
    {
        try
        {
            // The session is ended first; its id is then handed to the other services.
            string sessionId = await _loginService.LogoutAsync();

            foreach (var service in _logoutServices)
            {
                // Each service's failure is logged under its type name and the loop continues, so
                // one failing service neither blocks the rest nor fails the logout.
                try
                {
                    await service.LogoutAsync(sessionId);
                }
                catch (Exception ex)
                {
                    _webContext.Log.WriteError(ScadaUtils.BuildErrorMessage(ex, WebPhrases.ErrorInWebApi,
                        "Logout -> " + service.GetType().Name));
                }
            }

            return ApiResult.Success();
        }
        catch (UnauthorizedAccessException)
        {
            // As in Refresh, authorization failures from LogoutAsync propagate instead of becoming
            // a Fail result.
            throw;
        }
        catch (Exception ex)
        {
            _webContext.Log.WriteError(ScadaUtils.BuildErrorMessage(ex, WebPhrases.ErrorInWebApi, "Logout"));
            return ApiResult.Fail(ex.Message);
        }
    }
}
