using Scada.Data.Entities;

namespace ScadaWeb.Abstractions
{
    /// <summary>
    /// Issues and checks the web's tokens. An access token is good while it is unexpired and its
    /// session is open; a refresh token renews the session's access token once.
    /// </summary>
    public interface IJwtTokenService
    {
        /// <summary>
        /// Opens a session for the user and returns its access token.
        /// </summary>
        string CreateToken(User user, out string sessionId, out string refreshToken);

        /// <summary>
        /// Returns a new access token and refresh token for a refresh token of an open session;
        /// throws UnauthorizedAccessException for any other.
        /// </summary>
        string Refresh(string refreshToken, out string newRefreshToken);

        /// <summary>
        /// Checks an access token, giving its session ID and user ID when it is good.
        /// </summary>
        bool IsAllowed(string token, ref string sessionId, ref string userId);

        /// <summary>
        /// Closes the session, so that its tokens are no longer good.
        /// </summary>
        bool CloseSession(string sessionId);
    }
}
