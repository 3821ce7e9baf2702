/*
 * LoginAsync checks the user and password, asks IJwtTokenService for a session and puts the
 * refresh token in a cookie. RefreshAsync reads that cookie and replaces it with the new token.
 * LogoutAsync takes the sid claim that TokenAuthenticationHandler placed on the user, closes that
 * session and deletes the cookie. Each failure throws UnauthorizedAccessException, which Program
 * answers with 401.
 */
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using Scada.Data.Entities;
using ScadaWeb.Abstractions;

namespace Scada.Web.Services;

/// <summary>
/// Signs in the users of the static data. A user's Password holds the SHA-256 hash of the password
/// as hex. The refresh token is kept in an HTTP-only cookie sent back to the auth API only.
/// </summary>
public class LoginService(IHttpContextAccessor httpContextAccessor, UserService userService, IJwtTokenService tokenService)
    : ILoginService
{
    public const string RefreshCookie = "RefreshToken";

    private HttpContext HttpContext => httpContextAccessor.HttpContext;

    public Task<string> LoginAsync(string username, string password)
    {
        User user = userService.FindByName(username);
        // An unknown user, a disabled user and a wrong password all give the same error. The hash
        // comparison ignores case because ToHexString writes uppercase hex.
        if (user is not { Enabled: true } || password == null ||
            !string.Equals(user.Password, Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password))),
                StringComparison.OrdinalIgnoreCase))
        {
            throw new UnauthorizedAccessException("Wrong username or password.");
        }

        string token = tokenService.CreateToken(user, out _, out string refreshToken);
        SetRefreshCookie(refreshToken);
        return Task.FromResult(token);
    }

    public Task<string> RefreshAsync()
    {
        // A missing cookie passes null, which Refresh rejects.
        string token = tokenService.Refresh(HttpContext.Request.Cookies[RefreshCookie], out string refreshToken);
        SetRefreshCookie(refreshToken);
        return Task.FromResult(token);
    }

    public Task<string> LogoutAsync()
    {
        // The claim exists only when the request carried a good bearer token, so logging out
        // requires being signed in.
        string sessionId = HttpContext.User.FindFirstValue(JwtTokenService.SessionClaim) ??
            throw new UnauthorizedAccessException("Not signed in.");
        tokenService.CloseSession(sessionId);
        // The cookie is deleted with the same options used to set it, since a browser only matches
        // a deletion with the same Path.
        HttpContext.Response.Cookies.Delete(RefreshCookie, CookieOptions);
        return Task.FromResult(sessionId);
    }

    /// <summary>
    /// Path "/Api/Auth" sends the cookie only to that route. Secure follows the request, so over
    /// plain HTTP the cookie is not marked Secure.
    /// </summary>
    private CookieOptions CookieOptions => new()
    {
        HttpOnly = true,
        SameSite = SameSiteMode.Strict,
        Secure = HttpContext.Request.IsHttps,
        Path = "/Api/Auth"
    };

    private void SetRefreshCookie(string refreshToken) =>
        HttpContext.Response.Cookies.Append(RefreshCookie, refreshToken, CookieOptions);
}
