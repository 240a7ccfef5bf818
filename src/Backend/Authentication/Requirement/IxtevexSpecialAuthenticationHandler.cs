/*
 * Decides the admin, user and forward requirements against the applied configuration. For each
 * pending requirement it fetches role options for the provider named by the user's authentication
 * type and succeeds the requirement when the matching check passes. It never calls Fail, so an
 * unmet requirement simply stays pending. Admin implies user, and an identity of type
 * "LocalhostImplicit" counts as admin whenever LocalhostIsAdmin is set.
 */
using System.Security.Claims;
using AdIntegration.Backend.Authentication.Options;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;

namespace AdIntegration.Backend.Authentication.Requirement;

internal sealed class IxtevexSpecialAuthenticationHandler : IAuthorizationHandler
{
    private readonly ILogger<IxtevexSpecialAuthenticationHandler> _logger;
    private readonly AuthConfigManager _authConfigManager;

    public IxtevexSpecialAuthenticationHandler(ILogger<IxtevexSpecialAuthenticationHandler> logger, AuthConfigManager authConfigManager, IHttpContextAccessor contextAccessor)
    {
        _logger = logger;
        _authConfigManager = authConfigManager;
    }

    /// <summary>
    /// Succeeds unless the "internal" claim equals "disable-forward", the claim of a principal that is
    /// never forwarded.
    /// </summary>
    static bool CanForward(ClaimsPrincipal claimsPrincipal)
    {
        return claimsPrincipal.FindFirstValue("internal") != "disable-forward";
    }

    static bool IsLocalhostAdmin(ClaimsPrincipal claimsPrincipal, AuthOptions authOptions)
    {
        if (authOptions.LocalhostIsAdmin is false)
        {
            return false;
        }

        if (claimsPrincipal.Identity?.AuthenticationType == "LocalhostImplicit")
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Unauthenticated principals never pass. Allow passes if any listed role matches, and Deny
    /// passes unless one matches. Example: with Deny and AdminRoles ["Guests"], a principal in
    /// "Staff" passes while one in "Guests" fails.
    /// </summary>
    static bool IsAdmin(ClaimsPrincipal claimsPrincipal, AuthOptions authOptions, RoleOptions roleOptions)
    {
        if (claimsPrincipal.Identity?.IsAuthenticated != true)
        {
            return false;
        }

        if (authOptions.LocalhostIsAdmin && IsLocalhostAdmin(claimsPrincipal, authOptions))
        {
            return true;
        }

        switch (roleOptions.AdminRoleMode)
        {
            case RoleMode.DenyAll:
                return false;
            case RoleMode.AllowAll:
                return true;
            case RoleMode.Allow:
                foreach (var x in roleOptions.AdminRoles)
                {
                    if (claimsPrincipal.IsInRole(x))
                    {
                        return true;
                    }
                }

                break;
            case RoleMode.Deny:
                foreach (var x in roleOptions.AdminRoles)
                {
                    if (claimsPrincipal.IsInRole(x))
                    {
                        return false;
                    }
                }

                return true;
        }

        // Reached for Allow with no matching role or for an unrecognised mode.
        return false;
    }

    /// <summary>
    /// Any admin also counts as a user, before the user role mode is consulted.
    /// </summary>
    static bool IsUser(ClaimsPrincipal claimsPrincipal, AuthOptions authOptions, RoleOptions roleOptions)
    {
        if (IsAdmin(claimsPrincipal, authOptions, roleOptions))
        {
            return true;
        }

        if (claimsPrincipal.Identity?.IsAuthenticated != true)
        {
            return false;
        }

        switch (roleOptions.UserRoleMode)
        {
            case RoleMode.DenyAll:
                return false;
            case RoleMode.AllowAll:
                return true;
            case RoleMode.Allow:
                foreach (var x in roleOptions.UserRoles)
                {
                    if (claimsPrincipal.IsInRole(x))
                    {
                        return true;
                    }
                }

                break;
            case RoleMode.Deny:
                foreach (var x in roleOptions.UserRoles)
                {
                    if (claimsPrincipal.IsInRole(x))
                    {
                        return false;
                    }
                }

                return true;
        }

        return false;
    }

    /// <summary>
    /// With no configuration every requirement stays pending, so the request is not authorized.
    /// </summary>
    public async Task HandleAsync(AuthorizationHandlerContext context)
    {
        if (await _authConfigManager.GetConfigurationAsync() is not { } options)
        {
            return;
        }


        foreach (var requirement in context.PendingRequirements)
        {
            // The authentication type names the provider; the claims transformation sets it to the
            // provider name for remapped principals.
            var roleOptions = (await _authConfigManager.GetRoleOptionsForAsync(context.User.Identity?.AuthenticationType ?? ""))!;
            if (requirement is IsAdminRequirement && IsAdmin(context.User, options, roleOptions))
            {
                context.Succeed(requirement);
            }
            else if (requirement is IsUserRequirement && IsUser(context.User, options, roleOptions))
            {
                context.Succeed(requirement);
            }
            else if (requirement is CanForwardAuthentication && CanForward(context.User))
            {
                context.Succeed(requirement);
            }
        }
    }
}
