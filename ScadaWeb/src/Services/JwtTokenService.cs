/*
 * CreateToken records a session in _sessions, then issues an access token carrying the session in
 * the "sid" claim together with a refresh token held in OneTimeSessionStore. Refresh uses up that
 * refresh token and issues a new pair for the same session. IsAllowed checks the signature and
 * expiry, and also requires the session to still be open, so CloseSession cuts off tokens before
 * they expire. The service is a singleton, so all requests share the key and the sessions.
 */
using System.Collections.Concurrent;
using System.Security.Claims;
using System.Security.Cryptography;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using Scada.Data.Entities;
using ScadaWeb.Abstractions;

namespace Scada.Web.Services;

/// <summary>
/// Signs access tokens with a key made at start, so tokens end with the process. Sessions are kept in
/// memory. A refresh token is the session ID and a random part, good once within the lifetime of the
/// one-time IDs of OneTimeSessionStore.
/// </summary>
public class JwtTokenService : IJwtTokenService
{
    public const string SessionClaim = "sid";

    private readonly JsonWebTokenHandler _handler = new();
    /// <summary>
    /// The key is 32 random bytes, a 256-bit HMAC-SHA256 key. It is created once per instance, so a
    /// restart invalidates every token issued before it.
    /// </summary>
    private readonly SymmetricSecurityKey _key = new(RandomNumberGenerator.GetBytes(32));
    private readonly TimeSpan _lifetime;
    private readonly OneTimeSessionStore _refreshTokens;
    // session ID -> user ID
    private readonly ConcurrentDictionary<string, string> _sessions = new();

    public JwtTokenService(WebConfigService configService, OneTimeSessionStore refreshTokens)
    {
        _lifetime = TimeSpan.FromMinutes(configService.WebConfig.TokenExpireMinutes);
        _refreshTokens = refreshTokens;
    }

    public string CreateToken(User user, out string sessionId, out string refreshToken)
    {
        // The "N" format gives 32 hex digits with no dashes or dots, which lets Refresh split the
        // session ID off at the first dot.
        sessionId = Guid.NewGuid().ToString("N");
        _sessions[sessionId] = user.UserID.ToString();
        refreshToken = NewRefreshToken(sessionId);
        return Issue(sessionId, user.UserID.ToString());
    }

    public string Refresh(string refreshToken, out string newRefreshToken)
    {
        // For a token "ab12….F00D…", the part before the first dot is the session ID. A token with
        // no dot yields the whole string, and that string then fails the store check.
        string sessionId = refreshToken?.Split('.')[0];
        // The store check runs before the session lookup. A refresh token is therefore used up
        // even when its session has since been closed.
        if (sessionId == null || !_refreshTokens.CheckAndRemoveSid(refreshToken) ||
            !_sessions.TryGetValue(sessionId, out string userId))
        {
            throw new UnauthorizedAccessException("The refresh token is not valid.");
        }

        newRefreshToken = NewRefreshToken(sessionId);
        return Issue(sessionId, userId);
    }

    public bool IsAllowed(string token, ref string sessionId, ref string userId)
    {
        if (string.IsNullOrEmpty(token))
            return false;

        // This is a blocking wait on the async validation. The signature is checked against _key
        // and the expiry is checked, but issuer and audience are not, because Issue sets neither.
        TokenValidationResult result = _handler.ValidateTokenAsync(token, new TokenValidationParameters
        {
            IssuerSigningKey = _key,
            ValidateIssuer = false,
            ValidateAudience = false
        }).GetAwaiter().GetResult();

        // The session lookup comes after the signature check, so a closed session rejects a token
        // that is otherwise unexpired.
        if (!result.IsValid || !result.Claims.TryGetValue(SessionClaim, out object sid) ||
            !_sessions.TryGetValue(sid.ToString(), out string uid))
        {
            return false;
        }

        // The ref parameters are written only on success. On failure they keep whatever values the
        // caller passed in.
        sessionId = sid.ToString();
        userId = uid;
        return true;
    }

    /// <summary>
    /// Returns false when the session is unknown or already closed. Its refresh tokens stay in the
    /// store, but Refresh then rejects them at the session lookup.
    /// </summary>
    public bool CloseSession(string sessionId) => _sessions.TryRemove(sessionId, out _);

    private string NewRefreshToken(string sessionId)
    {
        // The random part is 32 bytes written as 64 hex characters after the dot.
        string token = sessionId + "." + Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
        _refreshTokens.AddSession(token);
        return token;
    }

    /// <summary>
    /// The token expires TokenExpireMinutes after issue. For example, a setting of 30 gives 30
    /// minutes.
    /// </summary>
    private string Issue(string sessionId, string userId) => _handler.CreateToken(new SecurityTokenDescriptor
    {
        Subject = new ClaimsIdentity([new Claim(JwtRegisteredClaimNames.Sub, userId), new Claim(SessionClaim, sessionId)]),
        Expires = DateTime.UtcNow.Add(_lifetime),
        SigningCredentials = new SigningCredentials(_key, SecurityAlgorithms.HmacSha256)
    });
}
