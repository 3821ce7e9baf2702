namespace Scada.Web.Services;

/// <summary>
/// Signs users in and out. The access token is returned; the refresh token travels in a cookie.
/// </summary>
public interface ILoginService
{
    /// <summary>
    /// Checks the credentials, opens a session and returns its access token.
    /// </summary>
    Task<string> LoginAsync(string username, string password);

    /// <summary>
    /// Returns a new access token for the refresh token in the request's cookie.
    /// </summary>
    Task<string> RefreshAsync();

    /// <summary>
    /// Closes the current user's session and returns its ID.
    /// </summary>
    Task<string> LogoutAsync();
}
