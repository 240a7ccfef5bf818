using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;

namespace AdIntegration.Backend.Authentication.Requirement;

// ASP.Net Core only allow OR of all roles and claims for security mumbo jumbo reasons - implement it ourselves for our own sanity
public sealed record IsAdminRequirement : IAuthorizationRequirement;

public sealed record IsUserRequirement : IAuthorizationRequirement;

public sealed record CanForwardAuthentication : IAuthorizationRequirement;
