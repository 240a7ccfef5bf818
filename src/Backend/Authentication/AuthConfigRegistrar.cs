/*
 * Registers the configuration manager, bound to the "Authentication" section, together with the
 * authorization handler and the claims transformation that both read their settings through it.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;

namespace AdIntegration.Backend.Authentication;

internal static class AuthConfigRegistrar
{
    public static WebApplicationBuilder SetupAuthenticationConfig(this WebApplicationBuilder builder)
    {
        builder.Services.AddOptions().Configure<AuthConfigManagerOptions>(builder.Configuration.GetSection("Authentication"));
        // A singleton, so the cached snapshots, the timestamp and the semaphore are shared by
        // every request.
        builder.Services.AddSingleton<AuthConfigManager>();

        builder.Services.AddSingleton<Microsoft.AspNetCore.Authorization.IAuthorizationHandler, Requirement.IxtevexSpecialAuthenticationHandler>();
        builder.Services.AddTransient<IClaimsTransformation, Transformation.AuthConfigClaimsTransformation>();
        return builder;
    }
}
