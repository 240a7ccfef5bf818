/*
 * Holds the whole authentication setup: one Windows provider, any number of OpenID providers and
 * the localhost-admin switch. Deep copying and value equality are built from each part's own Clone
 * and Equals.
 */
using System.Collections.Generic;
using System.Linq;

namespace AdIntegration.Backend.Authentication.Options;

public sealed class AuthOptions
{
    public WindowsAuthProviderOptions WindowsAuthentiction { get; set; } = new();
    public List<OpenIdProviderOptions> OpenIdProviders { get; set; } = [];
    public bool LocalhostIsAdmin { get; set; } = true;

    public bool Equals(AuthOptions? other)
    {
        if (ReferenceEquals(this, other))
            return true;
        if (other is null)
            return false;
        // Providers are compared in list order, so the same providers in a different order count
        // as different settings.
        return
            LocalhostIsAdmin.Equals(other.LocalhostIsAdmin) &&
            WindowsAuthentiction.Equals(other.WindowsAuthentiction) &&
            OpenIdProviders.SequenceEqual(other.OpenIdProviders);
    }

    public AuthOptions Clone() => new()
    {
        LocalhostIsAdmin = this.LocalhostIsAdmin,
        OpenIdProviders = this.OpenIdProviders.ConvertAll(p => p.Clone()).ToList(),
        WindowsAuthentiction = this.WindowsAuthentiction.Clone()
    };
    public static bool operator ==(AuthOptions? left, AuthOptions? right) => left?.Equals(right) ?? right is null;
    public static bool operator !=(AuthOptions? left, AuthOptions? right) => !(left == right);
    public override bool Equals(object? obj) => Equals(obj as AuthOptions);
    /// <summary>
    /// Only the provider count is hashed, which stays consistent with Equals because equal lists
    /// always have equal length.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(LocalhostIsAdmin, WindowsAuthentiction, OpenIdProviders.Count);


}
