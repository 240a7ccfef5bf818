namespace AdIntegration.Frontend.Pages.Config.ProviderConfig.Models;

public class ClaimSettingsModel {
    /// <summary>
    /// Defaults for new claim settings; each provider model overrides them as it needs.
    /// </summary>
    public string UserClaim { get; set; } = "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name";
    public string RoleClaim { get; set; } = "http://schemas.microsoft.com/ws/2008/06/identity/claims/role";
} 
