using System.DirectoryServices.AccountManagement;
using System.Security.Claims;
using System.Security.Principal;
using System.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Negotiate;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Routing;
using IAuthConfigProvider = AdIntegration.Backend.Authentication.Options.Abstract.IAuthConfigProvider;
using IHasProviderClaimOptions = AdIntegration.Backend.Authentication.Options.Abstract.IHasProviderClaimOptions;

namespace AdIntegration.Backend.Authentication.Transformation;

/// <summary>
///     Transforms incoming claims.
/// </summary>
internal class AuthConfigClaimsTransformation : IClaimsTransformation
{
    private readonly AuthConfigManager _authConfigManager;

    public AuthConfigClaimsTransformation(AuthConfigManager authConfigManager)
    {
        _authConfigManager = authConfigManager;
    }

    /// <summary>
    /// The return value lets a caller try a fallback value when the first one is blank.
    /// </summary>
    private bool AddClaimIfNotNull(string claimType, string? claimValue, List<Claim> claimList)
    {
        if (string.IsNullOrWhiteSpace(claimValue))
        {
            return false;
        }

        claimList.Add(new Claim(claimType, claimValue!));
        return true;
    }

    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    private ClaimsPrincipal ToClaimsPrincipal(UserPrincipal domainUser, string authType)
    {
        var claims = new List<Claim>();
        AddClaimIfNotNull("Name", domainUser.Name, claims);

        AddClaimIfNotNull("Name", domainUser.Name, claims);
        AddClaimIfNotNull("DisplayName", domainUser.DisplayName, claims);
        AddClaimIfNotNull("DistinguishedName", domainUser.DistinguishedName, claims);
        AddClaimIfNotNull("Email", domainUser.EmailAddress, claims);
        AddClaimIfNotNull("GivenName", domainUser.GivenName, claims);
        AddClaimIfNotNull("MiddleName", domainUser.MiddleName, claims);
        AddClaimIfNotNull("SamAccountName", domainUser.SamAccountName, claims);
        AddClaimIfNotNull("Sid", domainUser.Sid.ToString(), claims);
        AddClaimIfNotNull("Surname", domainUser.Surname, claims);
        AddClaimIfNotNull("UserPrincipalName", domainUser.UserPrincipalName, claims);

        using var groups = domainUser.GetGroups();
        foreach (var group in groups)
        {
            using var groupPrincipal = group;
            // A group's SamAccountName is preferred, with its Name used only when the
            // SamAccountName is blank.
            if (!AddClaimIfNotNull("Group", group.SamAccountName, claims))
            {
                AddClaimIfNotNull("Group", group.Name, claims);
            }
            AddClaimIfNotNull("GroupSid", group.Sid.ToString(), claims);
        }

        var claimIdentity = new ClaimsIdentity(claims, authType, "Name", "Group");
        return new ClaimsPrincipal(claimIdentity);
    }

    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    private ClaimsPrincipal TransformWindowsPrincipal(ClaimsPrincipal principal, string authType)
    {
        // Only names with exactly one backslash are looked up; "DOMAIN\alice" queries domain
        // DOMAIN for SamAccountName "alice", and any other form is returned unchanged.
        string nameWithDomain = principal.Identity?.Name ?? "";
        var split = nameWithDomain.Split('\\');
        if (split.Length != 2)
        {
            return principal;
        }
        using var principalContext = new PrincipalContext(ContextType.Domain, split[0]);
        using var userSearch = new UserPrincipal(principalContext);
        userSearch.SamAccountName = split[1];
        using var principalSearcher = new PrincipalSearcher(userSearch);
        using var foundPrincipal = principalSearcher.FindOne();
        // When the directory has no matching user, the original principal is kept.
        if (foundPrincipal is not UserPrincipal domainUser)
        {
            return principal;
        }

        return ToClaimsPrincipal(domainUser, authType);
    }

    public async Task<ClaimsPrincipal> TransformAsync(ClaimsPrincipal principal)
    {
        // early exit
        if (principal.Identity?.AuthenticationType is null)
        {
            return principal;
        }

        // attempt gathering more info about windows
        if (OperatingSystem.IsWindows() && principal.Identity?.AuthenticationType is (NegotiateDefaults.AuthenticationScheme or "Windows"))
        {
            // Directory failures are swallowed, so authentication still proceeds with the original
            // principal.
            try
            {
                principal = TransformWindowsPrincipal(principal, principal.Identity.AuthenticationType);
            }
            catch
            {
                // ignore
            }
        }

        // does custom claim mapping
        var provider = await _authConfigManager.GetProviderByNameAsync(principal.Identity!.AuthenticationType!);
        if (provider is not IHasProviderClaimOptions providerWithClaimOptions)
        {
            return principal;
        }
        var claimOptions = providerWithClaimOptions.ClaimOptions;
        var hasUsernameClaim = !string.IsNullOrWhiteSpace(claimOptions.UsernameClaim);
        var hasRoleClaim = !string.IsNullOrWhiteSpace(claimOptions.RoleClaim);

        // skip expensive if this is the default.
        if (hasUsernameClaim && ClaimTypes.Name.Equals(claimOptions.UsernameClaim, StringComparison.OrdinalIgnoreCase))
        {
            hasUsernameClaim = false;
        }

        if (hasRoleClaim && ClaimTypes.Role.Equals(claimOptions.RoleClaim, StringComparison.OrdinalIgnoreCase))
        {
            hasRoleClaim = false;
        }
        if (!hasUsernameClaim && !hasRoleClaim)
        {
            return principal;
        }

        // rename the original ones
        var claims = new List<Claim>();
        // The standard Role and Name claims are moved aside as "invalid_role" and "invalid_name".
        // A configured claim is then added again under the standard type alongside the original.
        // Example: with RoleClaim "groups", the claim groups=Admins yields Role=Admins plus
        // groups=Admins, and an existing Role=X becomes invalid_role=X. These type comparisons are
        // ordinal and case-sensitive.
        foreach (var claim in principal.Claims)
        {
            if (hasRoleClaim && claim.Type.Equals(ClaimTypes.Role))
            {
                claims.Add(new Claim("invalid_role", claim.Value));
            }
            else if (hasUsernameClaim && claim.Type.Equals(ClaimTypes.Name))
            {
                claims.Add(new Claim("invalid_name", claim.Value));
            }
            else
            {
                if (hasRoleClaim && claim.Type.Equals(claimOptions.RoleClaim))
                {
                    claims.Add(new Claim(ClaimTypes.Role, claim.Value));
                }

                if (hasUsernameClaim && claim.Type.Equals(claimOptions.UsernameClaim))
                {
                    claims.Add(new Claim(ClaimTypes.Name, claim.Value));
                }

                claims.Add(claim);
            }
        }

        // The new identity uses the default ClaimTypes.Name and ClaimTypes.Role as its name and
        // role types. It is authenticated because its authentication type, the provider name, is
        // not empty.
        return new ClaimsPrincipal(new ClaimsIdentity(claims, provider.Metadata.Name));
    }
}
