using System.Security.Claims;
using Microsoft.AspNetCore.Components.Authorization;

namespace AdIntegration.Backend.Security;

/// <summary>
/// Uses <see cref="AuthenticationStateProvider"/> from frontend/Blazor to retrieve current user information
/// </summary>
/// <param name="authenticationStateProvider"></param>
internal sealed class AuthStateUserInfoProvider(AuthenticationStateProvider authenticationStateProvider)
    : UserInfoProviderBase, IFrontendUserInfoProvider
{
    /// <inheritdoc />
    public override ClaimsPrincipal Principal { get; } =
        authenticationStateProvider.GetAuthenticationStateAsync().GetAwaiter().GetResult().User;
}
