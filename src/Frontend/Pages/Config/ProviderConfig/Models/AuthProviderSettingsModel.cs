/*
 * Aggregates the editable settings for every provider kind: one Localhost, one Windows and any
 * number of Entra ID entries.
 */
namespace AdIntegration.Frontend.Pages.Config.ProviderConfig.Models;

public class AuthProviderSettingsModel {
    public LocalhostProviderSettingsModel Localhost { get; set; } = new();

    public WindowsProviderSettingsModel Windows { get; set; } = new();
    
    public List<EntraIdProviderSettingsModel> EntraIdProviders { get; set; } = new();
}
