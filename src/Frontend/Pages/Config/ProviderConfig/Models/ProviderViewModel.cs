/*
 * Wraps a configured auth provider for display, deriving type flags and optional role and claim
 * options once in the constructor.
 */
using AdIntegration.Backend.Authentication.Options;
using AdIntegration.Backend.Authentication.Options.Abstract;

namespace AdIntegration.Frontend.Pages.Config.ProviderConfig.Models;

public class ProviderViewModel {
    private readonly IAuthConfigProvider _provider;

    public bool IsActive { get; }
    public bool IsWindowsAuthentication { get; }
    public bool IsEntraId { get; }
    public bool IsLocalhost { get; }
    public bool IsCurrent { get; }
    public bool HasRoleOptions { get; }
    public bool HasClaimOptions { get; }

    public IAuthConfigProvider Provider => _provider;
    public ProviderMetadataOptions Metadata => _provider.Metadata;
    public RoleOptions? RoleOptions { get; }
    public ClaimOptions? ClaimOptions { get; }

    /// <summary>
    /// Every flag is a snapshot taken here, and only Metadata reads the provider live, so a later
    /// change to Metadata.Active is not reflected in IsActive.
    /// </summary>
    public ProviderViewModel(IAuthConfigProvider provider, bool isCurrent) {
        _provider = provider;
        IsCurrent = isCurrent;
        IsActive = _provider.Metadata.Active;
        IsWindowsAuthentication = _provider is WindowsAuthProviderOptions;
        IsLocalhost = _provider is LocalhostAdminProviderOptions;
        // Entra ID needs both the OpenID options type and the EntraId well-known marker; any other
        // OpenID provider leaves this false.
        IsEntraId = _provider is OpenIdProviderOptions && _provider.WellKnownProvider == WellKnownProvider.EntraId;

        // Providers without role or claim support keep the Has flags false and the matching
        // options null.
        if (_provider is IHasRoleOptions r) {
            HasRoleOptions = true;
            RoleOptions = r.RoleOptions;
        }

        if (_provider is IHasProviderClaimOptions c) {
            HasClaimOptions = true;
            ClaimOptions = c.ClaimOptions;
        }
    }
}
