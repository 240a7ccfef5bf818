/*
 * Keeps admin and user role lists normalized. Each list is exposed both as an array and as a
 * comma-separated string, and both setters write the same backing field.
 */
using AdIntegration.Backend.Authentication.Options;

namespace AdIntegration.Frontend.Pages.Config.ProviderConfig.Models;

public class RoleSettingsModel {
    private string[] _userRoles = [];
    private string[] _adminRoles = [];

    public RoleMode AdminMode { get; set; } = RoleMode.DenyAll;

    public string[] AdminRoles {
        get => _adminRoles;
        set => SetRoles(value, ref _adminRoles);
    }
    
    public string AdminRolesString {
        get => string.Join(", ", _adminRoles);
        set => SetRoles(value, ref _adminRoles);
    }


    public RoleMode UserMode { get; set; }
    public string[] UserRoles {
        get => _userRoles;
        set => SetRoles(value, ref _userRoles);
    }
    
    public string UserRolesString {
        get => string.Join(", ", _userRoles);
        set => SetRoles(value, ref _userRoles);
    }

    /// <summary>
    /// Splits on commas, trims, drops blanks and removes exact duplicates, so " a, b,,a " becomes
    /// ["a","b"] and reads back as "a, b". Null clears the list.
    /// </summary>
    private void SetRoles(string rolesString, ref string[] field) {
        if (rolesString is null) {
            field = [];
            return;
        }
        
        field = rolesString
            .Split(',')
            .Select(x => x.Trim())
            .Where(x => !string.IsNullOrEmpty(x))
            .Distinct()
            .ToArray();
    }
    
    /// <summary>
    /// Array input gets the same trimming, blank removal and de-duplication, so both setters store
    /// equivalent results.
    /// </summary>
    private void SetRoles(string[] roles, ref string[] field) {
        field = roles
            .Select(x => x.Trim())
            .Where(x => !string.IsNullOrEmpty(x))
            .Distinct()
            .ToArray();
    }
}
