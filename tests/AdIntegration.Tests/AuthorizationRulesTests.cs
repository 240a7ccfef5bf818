/*
 * Tests of the authorization handler and the claims transformation, against a store holding one
 * Entra ID provider named corp. Each helper call writes a fresh store and returns a new manager
 * over it; this stands for a restart, so the saved settings are in effect. Principals name their
 * provider through the identity's authentication type. Requirements are checked by running the
 * handler directly on an AuthorizationHandlerContext.
 */
using System.Security.Claims;
using AdIntegration.Backend.Authentication;
using AdIntegration.Backend.Authentication.Options;
using AdIntegration.Backend.Authentication.Options.Abstract;
using AdIntegration.Backend.Authentication.Requirement;
using AdIntegration.Backend.Authentication.Transformation;
using AdIntegration.Frontend.Common.Constants;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging.Abstractions;

namespace AdIntegration.Tests;

public class AuthorizationRulesTests
{
    private static async Task<AuthConfigManager> ManagerWithCorpAsync(RoleOptions roleOptions, ClaimOptions? claimOptions = null)
    {
        var store = Path.Combine(TestGateway.NewFolder(), "providers.store.bin");
        await TestGateway.AuthManager(store).PersistConfigurationAfterRestartAsync(new AuthOptions
        {
            OpenIdProviders = [new OpenIdProviderOptions
            {
                WellKnownProvider = WellKnownProvider.EntraId, Metadata = { Name = "corp" },
                RoleOptions = roleOptions, ClaimOptions = claimOptions ?? new ClaimOptions()
            }]
        });
        return TestGateway.AuthManager(store);
    }

    private static async Task<bool> SucceedsAsync(AuthConfigManager manager, IAuthorizationRequirement requirement, ClaimsPrincipal user)
    {
        // A bare HttpContextAccessor has no HttpContext, so these checks run with no HTTP request.
        var handler = new IxtevexSpecialAuthenticationHandler(NullLogger<IxtevexSpecialAuthenticationHandler>.Instance, manager, new HttpContextAccessor());
        var context = new AuthorizationHandlerContext([requirement], user, null);
        await handler.HandleAsync(context);
        return context.HasSucceeded;
    }

    /// <summary>
    /// The authentication type names the provider; the user name is always alice, and each role
    /// becomes a role claim.
    /// </summary>
    private static ClaimsPrincipal User(string authenticationType, params string[] roles) =>
        new(new ClaimsIdentity([new Claim(ClaimTypes.Name, "alice"), .. roles.Select(r => new Claim(ClaimTypes.Role, r))], authenticationType));

    /// <summary>
    /// Each mode is tried on the admin rule and on the user rule. The other rule is DenyAll, so
    /// only the rule under test can grant access.
    /// </summary>
    [Theory]
    [InlineData(RoleMode.Allow, "Listed", true)]
    [InlineData(RoleMode.Allow, "Other", false)]
    [InlineData(RoleMode.Deny, "Listed", false)]
    [InlineData(RoleMode.Deny, "Other", true)]
    [InlineData(RoleMode.AllowAll, "Other", true)]
    [InlineData(RoleMode.DenyAll, "Listed", false)]
    public async Task RoleModesDecideAdminAndUser(RoleMode mode, string role, bool expected)
    {
        var asAdmin = await ManagerWithCorpAsync(new RoleOptions { AdminRoleMode = mode, AdminRoles = ["Listed"], UserRoleMode = RoleMode.DenyAll });
        var asUser = await ManagerWithCorpAsync(new RoleOptions { AdminRoleMode = RoleMode.DenyAll, UserRoleMode = mode, UserRoles = ["Listed"] });

        Assert.Equal(expected, await SucceedsAsync(asAdmin, new IsAdminRequirement(), User("corp", role)));
        // An admin also passes the user requirement: with user roles denied, the result follows
        // the admin rule, so Allow with Listed succeeds.
        Assert.Equal(expected, await SucceedsAsync(asAdmin, new IsUserRequirement(), User("corp", role)));
        // Admin rights never come from the user rule.
        Assert.False(await SucceedsAsync(asUser, new IsAdminRequirement(), User("corp", role)));
        Assert.Equal(expected, await SucceedsAsync(asUser, new IsUserRequirement(), User("corp", role)));
    }

    [Fact]
    public async Task LocalhostIsAdminAndUnknownOrAnonymousUsersAreNot()
    {
        var manager = await ManagerWithCorpAsync(new RoleOptions { AdminRoleMode = RoleMode.AllowAll, UserRoleMode = RoleMode.AllowAll });

        // The LocalhostImplicit scheme is admin with no roles at all. An authentication type that
        // matches no provider is not a user, even with every role allowed.
        Assert.True(await SucceedsAsync(manager, new IsAdminRequirement(), User("LocalhostImplicit")));
        Assert.False(await SucceedsAsync(manager, new IsUserRequirement(), User("elsewhere")));
        // An identity without an authentication type is anonymous and fails, even with a name
        // claim equal to the provider name.
        Assert.False(await SucceedsAsync(manager, new IsUserRequirement(), new ClaimsPrincipal(new ClaimsIdentity([new Claim("name", "corp")]))));
    }

    [Fact]
    public async Task OnlyAPrincipalCarryingDisableAuthForwardIsNotForwarded()
    {
        var manager = await ManagerWithCorpAsync(new RoleOptions());
        // The claim alone decides: this principal uses the localhost scheme and still fails
        // CanForward.
        var localhostAdmin = new ClaimsPrincipal(new ClaimsIdentity([GlobalConstants.Claims.DisableAuthForward], "LocalhostImplicit"));

        Assert.True(await SucceedsAsync(manager, new CanForwardAuthentication(), User("corp")));
        Assert.False(await SucceedsAsync(manager, new CanForwardAuthentication(), localhostAdmin));
    }

    [Fact]
    public async Task ClaimsTransformationMapsConfiguredUsernameAndRoleClaims()
    {
        // The provider maps preferred_username to the name and groups to the roles.
        var manager = await ManagerWithCorpAsync(new RoleOptions(), new ClaimOptions { UsernameClaim = "preferred_username", RoleClaim = "groups" });
        var transformation = new AuthConfigClaimsTransformation(manager);
        var principal = new ClaimsPrincipal(new ClaimsIdentity([
            new Claim(ClaimTypes.Name, "Alice Example"), new Claim(ClaimTypes.Role, "Old"),
            new Claim("preferred_username", "alice@corp"), new Claim("groups", "Users")], "corp"));

        var result = await transformation.TransformAsync(principal);

        Assert.Equal("alice@corp", result.Identity!.Name);
        Assert.Equal("corp", result.Identity.AuthenticationType);
        Assert.True(result.IsInRole("Users"));
        Assert.False(result.IsInRole("Old"));
        // The old role and name survive under invalid_role and invalid_name, and the
        // authentication type is kept.
        Assert.Equal("Old", result.FindFirstValue("invalid_role"));
        Assert.Equal("Alice Example", result.FindFirstValue("invalid_name"));
    }
}
