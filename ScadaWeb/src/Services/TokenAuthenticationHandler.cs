/*
 * A request with no Authorization header or another scheme gets NoResult, so it goes on
 * unauthenticated. A bearer token is checked by IsAllowed. On success the principal carries the
 * user ID as NameIdentifier and the "sid" claim that LoginService.LogoutAsync reads.
 */
using System.Security.Claims;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;
using ScadaWeb.Abstractions;

namespace Scada.Web.Services;

/// <summary>
/// Signs in a request that carries a good access token as "Authorization: Bearer token".
/// </summary>
public class TokenAuthenticationHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger,
    UrlEncoder encoder, IJwtTokenService tokenService) : AuthenticationHandler<AuthenticationSchemeOptions>(options, logger, encoder)
{
    public const string SchemeName = "Bearer";

    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        string header = Request.Headers.Authorization;
        if (header == null || !header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            return Task.FromResult(AuthenticateResult.NoResult());

        string sessionId = null;
        string userId = null;
        // "Bearer ".Length is 7, so a header "Bearer  abc " yields the token "abc" after the trim.
        if (!tokenService.IsAllowed(header["Bearer ".Length..].Trim(), ref sessionId, ref userId))
            return Task.FromResult(AuthenticateResult.Fail("The token is not valid."));

        var identity = new ClaimsIdentity(
            [new Claim(ClaimTypes.NameIdentifier, userId), new Claim(JwtTokenService.SessionClaim, sessionId)], SchemeName);
        // The ticket uses the same scheme name that Program registers as the default.
        return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), SchemeName)));
    }
}
