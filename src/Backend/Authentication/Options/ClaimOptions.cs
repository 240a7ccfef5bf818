using System.Security.Claims;

namespace AdIntegration.Backend.Authentication.Options;

public sealed class ClaimOptions
{
    /// <summary>  
    /// The claim name used to look up a user's succinct account name.  Default is 'ClaimTypes.Name'.  
    /// </summary>  
    /// <remarks>  
    /// <para>Active Directory: 'unique_name', 'upn'.</para>  
    /// <para>ActiveDirectoryFederationServices: Default is click thru, use 'unique_name' and 'upn'.</para>  
    /// </remarks>  
    public string UsernameClaim { get; set; } = ClaimTypes.Name;
    ///<summary>  
    /// The claim name used to identify a user's role membership.  Default is 'ClaimTypes.Role'.  
    /// </summary>  
    /// <remarks>  
    /// <para>Active Directory: usage depends on where claims are being pulled from ActiveDirectory and transformed.</para>  
    /// <para>ActiveDirectoryFederationServices: Default is click thru, use 'roles'.</para>  
    /// </remarks>  
    public string RoleClaim { get; set; } = ClaimTypes.Role;

    /// <summary>
    /// Strings are immutable, so copying the references gives an independent clone.
    /// </summary>
    public ClaimOptions Clone() => new()
    {
        UsernameClaim = this.UsernameClaim,
        RoleClaim = this.RoleClaim
    };

    public bool Equals(ClaimOptions? other)
    {
        if (ReferenceEquals(this, other))
            return true;
        if (other is null)
            return false;
        // Both claim names are compared ordinally and case-sensitively.
        return UsernameClaim.Equals(other.UsernameClaim) &&
            RoleClaim.Equals(other.RoleClaim);
    }

    public override bool Equals(object? obj) => Equals(obj as ClaimOptions);
    /// <summary>
    /// Hashing the same two strings that Equals compares keeps the hash code consistent with
    /// equality.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(UsernameClaim, RoleClaim);
}
