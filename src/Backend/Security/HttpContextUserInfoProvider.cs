using System.Security.Claims;
using Microsoft.AspNetCore.Http;

namespace AdIntegration.Backend.Security;

/// <summary>
/// Uses HTTP context to retrieves current user information.
/// </summary>
/// <param name="httpContextAccessor"></param>
internal sealed class HttpContextUserInfoProvider(IHttpContextAccessor httpContextAccessor)
    : UserInfoProviderBase, IBackendUserInfoProvider
{
    /// <inheritdoc />
    public override ClaimsPrincipal Principal { get; } = httpContextAccessor.HttpContext?.User ?? new ClaimsPrincipal();
}
