/*
 * Carries a provider's name, display text, description and active flag, with a full copy and value
 * equality over all four.
 */
namespace AdIntegration.Backend.Authentication.Options;

public sealed class ProviderMetadataOptions
{
    /// <summary>
    /// Serves as the authentication scheme name and as part of the OpenID callback path.
    /// ProviderMetadataOptionsValidator checks that it is non-empty and not already taken.
    /// </summary>
    public string Name { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public string Description { get; set; } = "";
    public bool Active { get; set; } = true;

    public ProviderMetadataOptions Clone() => new()
    {
        Active = Active,
        Name = Name,
        Description = Description,
        DisplayName = DisplayName,
    };
    public bool Equals(ProviderMetadataOptions? other)
    {
        if (ReferenceEquals(this, other))
            return true;
        if (other is null)
            return false;
        return
            Name.Equals(other.Name) &&
            DisplayName.Equals(other.DisplayName) &&
            Description.Equals(other.Description) &&
            Active == other.Active;
    }

    public override bool Equals(object? obj) => Equals(obj as ProviderMetadataOptions);
    public override int GetHashCode() => HashCode.Combine(Name, DisplayName, Description, Active);
}
