/*
 * Names the claim types that supply user name and roles, defaulting to the standard .NET
 * ClaimTypes values.
 */
using System.Security.Claims;

namespace AdIntegration.Frontend.Pages.Config.ProviderConfig.Models;

public class ClaimSettingsModel {
    public string UserClaim { get; set; } = ClaimTypes.Name;
    public string RoleClaim { get; set; } = ClaimTypes.Role;
} 
