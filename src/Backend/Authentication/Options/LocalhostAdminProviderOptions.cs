/*
 * Fixed settings for the localhost scheme: both role modes are AllowAll, and
 * LocalhostAuthenticationHandler is registered under "LocalhostImplicit", the scheme name the
 * handler puts on its tickets. Both properties are get-only, so their objects can't be swapped
 * out.
 */
using AdIntegration.Backend.Authentication.Handler;
using AdIntegration.Backend.Authentication.Options.Abstract;
using Microsoft.AspNetCore.Authentication;

namespace AdIntegration.Backend.Authentication.Options;

public sealed class LocalhostAdminProviderOptions : IAuthConfigProvider, IHasProviderConfigurator, IHasProviderMetadata, IHasRoleOptions
{
    public WellKnownProvider WellKnownProvider => WellKnownProvider.Localhost;
    public RoleOptions RoleOptions { get; } = new()
    {
        AdminRoleMode = RoleMode.AllowAll,
        UserRoleMode = RoleMode.AllowAll,
    };
    public ProviderMetadataOptions Metadata { get; } = new()
    {
        Name = "LocalhostImplicit",
        DisplayName = "Localhost",
    };

    public void ConfigureProvider(AuthenticationBuilder authBuilder)
    {
        authBuilder.AddScheme<LocalhostAuthenticationOptions, LocalhostAuthenticationHandler>(Metadata.Name, Metadata.DisplayName, _ => { });
    }
}
