/*
 * Windows provider settings, defaulting to user mode AllowAll and admin mode DenyAll with empty
 * role lists.
 */
using AdIntegration.Backend.Authentication.Options;

namespace AdIntegration.Frontend.Pages.Config.ProviderConfig.Models;

public class WindowsProviderSettingsModel {
    public bool Active { get; set; } = false;
    public string DisplayName { get; set; } = "";
    public string Description { get; set; } = "";
    
    /// <summary>
    /// Only the user claim is overridden; RoleClaim keeps its ClaimTypes.Role default.
    /// </summary>
    public ClaimSettingsModel ClaimSettings { get; set; } = new ClaimSettingsModel {
        UserClaim = "UserPrincipalName"
    };

    public RoleSettingsModel RoleSettings { get; set; } = new RoleSettingsModel {
        AdminMode = RoleMode.DenyAll,
        AdminRoles = [],
        UserMode = RoleMode.AllowAll,
        UserRoles = [],
    };
}
