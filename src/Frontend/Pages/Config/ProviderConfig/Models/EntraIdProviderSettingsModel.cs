/*
 * Holds one Entra ID provider's editable settings. Active starts false and every connection string
 * starts empty, so a new entry fails EntraIdProviderSettingsModelValidator until it is filled in.
 */
using System.Security.Claims;

namespace AdIntegration.Frontend.Pages.Config.ProviderConfig.Models;

public class EntraIdProviderSettingsModel {
    public bool Active { get; set; }
    
    public string Name { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public string Description { get; set; } = "";
    
    public string Instance { get; set; } = "";
    public string TenantId { get; set; } = "";
    public string ClientId { get; set; } = "";
    public string ClientSecret { get; set; } = "";
    
    /// <summary>
    /// Overrides the user claim to preferred_username, while the role claim stays the standard role
    /// type.
    /// </summary>
    public ClaimSettingsModel ClaimSettings { get; set; } = new ClaimSettingsModel {
        UserClaim = "preferred_username",
        RoleClaim = ClaimTypes.Role
    };

    public RoleSettingsModel RoleSettings { get; set; } = new RoleSettingsModel();
} 
