/*
 * Describes the Windows Negotiate provider. Its defaults leave it inactive, set admin roles to
 * DenyAll and user roles to AllowAll, and read the user name and groups from the
 * "UserPrincipalName" and "Group" claims. ConfigureProvider registers the scheme only when the
 * process is not named "w3wp".
 */
using System;
using System.Diagnostics;
using AdIntegration.Backend.Authentication.Options.Abstract;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Negotiate;
using Microsoft.Extensions.DependencyInjection;

namespace AdIntegration.Backend.Authentication.Options;

public sealed class WindowsAuthProviderOptions : IAuthConfigProvider, IHasProviderConfigurator, IHasProviderMetadata, IHasRoleOptions, IHasProviderClaimOptions
{
    public ProviderMetadataOptions Metadata { get; set; } = new()
    {
        Name = "Windows",
        DisplayName = "Windows",
        Description = "Login using Active Directory",
        Active = false,
    };
    public RoleOptions RoleOptions { get; set; } = new()
    {
        AdminRoles = [],
        AdminRoleMode = RoleMode.DenyAll,

        UserRoles = [],
        UserRoleMode = RoleMode.AllowAll,
    };
    public ClaimOptions ClaimOptions { get; set; } = new()
    {
        UsernameClaim = "UserPrincipalName",
        RoleClaim = "Group",
    };

    /// <summary>
    /// Get-only and fixed, which is why Clone and Equals leave it out.
    /// </summary>
    public WellKnownProvider WellKnownProvider { get; } = WellKnownProvider.Windows;

    /// <summary>
    /// Inside IIS nothing is registered here. Otherwise the scheme uses the fixed name from
    /// NegotiateDefaults, not Metadata.Name, with Metadata.DisplayName as its display text.
    /// </summary>
    public void ConfigureProvider(AuthenticationBuilder authBuilder)
    {
        var appName = Process.GetCurrentProcess().ProcessName;
        // The comparison is case-sensitive, so only a process named exactly "w3wp" counts as IIS.
        var isIis = string.Compare(appName, "w3wp") == 0;
        //Add Negotiateanyway in development, since it cannot be known from Visual Studio alone if the application runs on IIS Express or Kestrel
        if (!isIis)
            authBuilder.AddNegotiate(NegotiateDefaults.AuthenticationScheme, Metadata.DisplayName, options => { });
    }

    public WindowsAuthProviderOptions Clone() => new()
    {
        Metadata = this.Metadata.Clone(),
        ClaimOptions = this.ClaimOptions.Clone(),
        RoleOptions = this.RoleOptions.Clone(),
    };

    /// <summary>
    /// Two nulls are equal, and a null on only one side is unequal, because a null left operand
    /// falls through to the right-is-null test.
    /// </summary>
    public static bool operator ==(WindowsAuthProviderOptions? left, WindowsAuthProviderOptions? right) => left?.Equals(right) ?? right is null;
    public static bool operator !=(WindowsAuthProviderOptions? left, WindowsAuthProviderOptions? right) => !(left == right);
    public bool Equals(WindowsAuthProviderOptions? other)
    {
        if (ReferenceEquals(this, other))
            return true;
        if (other is null)
            return false;
        return
            this.Metadata.Equals(other.Metadata) &&
            this.RoleOptions.Equals(other.RoleOptions) &&
            this.ClaimOptions.Equals(other.ClaimOptions);
    }
    public override bool Equals(object? obj) => Equals(obj as WindowsAuthProviderOptions);
    public override int GetHashCode() => HashCode.Combine(Metadata, RoleOptions, ClaimOptions);
}
