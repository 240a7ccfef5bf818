/*
 * Describes one OpenID Connect provider and registers it as an authentication scheme named after
 * its metadata. ConfigureProvider copies the OpenIdConnectOptions values onto the framework's
 * handler options. Clone and Equals delegate to each part, so two providers match only when all
 * five parts match.
 */
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.DependencyInjection;
using AdIntegration.Backend.Authentication.Options.Abstract;

namespace AdIntegration.Backend.Authentication.Options;

public sealed class OpenIdProviderOptions : IAuthConfigProvider, IHasProviderConfigurator, IHasProviderMetadata, IHasRoleOptions, IHasProviderClaimOptions, IHasProviderOptions<OpenIdConnectOptions>
{
    public WellKnownProvider WellKnownProvider { get; set; }

    public ProviderMetadataOptions Metadata { get; set; } = new();
    public OpenIdConnectOptions Options { get; set; } = new();
    public RoleOptions RoleOptions { get; set; } = new();
    public ClaimOptions ClaimOptions { get; set; } = new();

    public void ConfigureProvider(AuthenticationBuilder authBuilder)
    {
        // Metadata.Name is read now as the scheme name, and ASP.NET Core rejects a second scheme
        // with the same name. The delegate reads Options later, when the framework builds the
        // handler options.
        authBuilder.AddOpenIdConnect(Metadata.Name, Metadata.DisplayName, options =>
        {
            options.ClientId = Options.ClientId;
            options.ClientSecret = Options.ClientSecret;
            options.Authority = Options.Authority;
            options.ResponseType = Options.ResponseType;
            options.ResponseMode = Options.ResponseMode;
            // Each provider gets its own callback path, e.g. Name "Corp" gives
            // "/signin-oidc-Corp", so responses from several providers reach the right handler.
            options.CallbackPath = $"/signin-oidc-{Metadata.Name}";
            foreach (var scope in Options.Scopes)
            {
                options.Scope.Add(scope);
            }
            // Renames incoming JWT claim types to their ClaimTypes URIs, the form that the
            // ClaimOptions defaults look for.
            options.MapInboundClaims = true;
        });
    }

    public OpenIdProviderOptions Clone() => new()
    {
        Metadata = this.Metadata.Clone(),
        Options = this.Options.Clone(),
        ClaimOptions = this.ClaimOptions.Clone(),
        RoleOptions = this.RoleOptions.Clone(),
        WellKnownProvider = this.WellKnownProvider,
    };

    public bool Equals(OpenIdProviderOptions? other)
    {
        if (ReferenceEquals(this, other))
            return true;
        if (other is null)
            return false;
        return
            WellKnownProvider == other.WellKnownProvider &&
            Metadata.Equals(other.Metadata) &&
            Options.Equals(other.Options) &&
            RoleOptions.Equals(other.RoleOptions) &&
            ClaimOptions.Equals(other.ClaimOptions);
    }

    public override bool Equals(object? obj) => Equals(obj as OpenIdProviderOptions);
    public override int GetHashCode() => HashCode.Combine(WellKnownProvider, Metadata, Options, RoleOptions, ClaimOptions);
}
