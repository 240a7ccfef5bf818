/*
 * Authenticates requests that come from the server's own machine and gives them one fixed
 * principal with the "Admin" role claim. HandleAuthenticateAsync first reads the LocalhostIsAdmin
 * setting from AuthConfigManager and then compares the connection addresses. Any failed check
 * returns NoResult, which leaves other schemes free to authenticate the request.
 */
using System.Security.Claims;
using System.Text.Encodings.Web;
using AdIntegration.Frontend.Common.Constants;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace AdIntegration.Backend.Authentication.Handler;

internal sealed class LocalhostAuthenticationOptions : AuthenticationSchemeOptions
{
}

internal sealed class LocalhostAuthenticationHandler : AuthenticationHandler<LocalhostAuthenticationOptions>
{
    /// <summary>
    /// Built once and shared by every successful ticket. Its identity type and the ticket scheme
    /// are both "LocalhostImplicit", the scheme name that LocalhostAdminProviderOptions registers.
    /// </summary>
    private static readonly ClaimsPrincipal _localhostPrincipal = new ClaimsPrincipal(
            new ClaimsIdentity([
                new Claim(ClaimTypes.Name, "Localhost"),
                new Claim(ClaimTypes.Role, "Admin"),
                GlobalConstants.Claims.DisableAuthForward
            ],
            "LocalhostImplicit"));

    private readonly AuthConfigManager _authConfigManager;

    public LocalhostAuthenticationHandler(
        IOptionsMonitor<LocalhostAuthenticationOptions> options,
        ILoggerFactory loggerFactory,
        UrlEncoder urlEncoder,
        AuthConfigManager authConfigManager)
        : base(options, loggerFactory, urlEncoder)
    {
        _authConfigManager = authConfigManager;
    }

    protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        var config = await _authConfigManager.GetConfigurationAsync();
        // A null configuration counts as false, so this is off unless the setting is explicitly
        // true.
        if (config?.LocalhostIsAdmin != true)
        {
            return AuthenticateResult.NoResult();
        }

        // When no local address is known, neither check runs, even if the remote address is
        // loopback.
        if (Context.Connection.LocalIpAddress is not null)
        {
            if (Context.Connection.LocalIpAddress.Equals(Context.Connection.RemoteIpAddress))
            {
                return AuthenticateResult.Success(new AuthenticationTicket(_localhostPrincipal, "LocalhostImplicit"));
            }

            if (Context.Connection.RemoteIpAddress is not null && System.Net.IPAddress.IsLoopback(Context.Connection.RemoteIpAddress))
            {
                return AuthenticateResult.Success(new AuthenticationTicket(_localhostPrincipal, "LocalhostImplicit"));
            }
        }

        return AuthenticateResult.NoResult();
    }
}
