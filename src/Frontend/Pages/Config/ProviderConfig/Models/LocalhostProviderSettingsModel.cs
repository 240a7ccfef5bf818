/*
 * Holds only the on/off switch for the localhost provider, off by default.
 */
namespace AdIntegration.Frontend.Pages.Config.ProviderConfig.Models;

public class LocalhostProviderSettingsModel {
    public bool Active { get; set; } = false;
} 
