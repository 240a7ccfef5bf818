/*
 * Lists the user and admin roles for a provider and how each list is applied, with copying and
 * order-insensitive equality.
 */
using System;
using System.Linq;

namespace AdIntegration.Backend.Authentication.Options;

public sealed class RoleOptions
{
    public string[] UserRoles { get; set; } = [];
    /// <summary>
    /// With no initializer, this starts as Allow, the enum's zero value.
    /// </summary>
    public RoleMode UserRoleMode { get; set; }

    public string[] AdminRoles { get; set; } = [];
    public RoleMode AdminRoleMode { get; set; } = RoleMode.Allow;

    /// <summary>
    /// The role arrays are shared with the source, not copied.
    /// </summary>
    public RoleOptions Clone() => new()
    {
        AdminRoleMode = this.AdminRoleMode,
        AdminRoles = this.AdminRoles,

        UserRoleMode = this.UserRoleMode,
        UserRoles = this.UserRoles,
    };

    public bool Equals(RoleOptions? other)
    {
        if (ReferenceEquals(this, other))
            return true;
        if (other is null)
            return false;
        return
            this.UserRoleMode.Equals(other.UserRoleMode) &&
            this.UserRoles.Order().SequenceEqual(other.UserRoles.Order()) &&
            this.AdminRoleMode.Equals(other.AdminRoleMode) &&
            this.AdminRoles.Order().SequenceEqual(other.AdminRoles.Order());
    }

    public override bool Equals(object? obj) => Equals(obj as RoleOptions);
    /// <summary>
    /// Array lengths are hashed rather than their contents, so the hash ignores role order just as
    /// Equals does.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(UserRoleMode, UserRoles.Length, AdminRoleMode, AdminRoles.Length);
}

public enum RoleMode
{
    Allow,
    Deny,
    DenyAll,
    AllowAll
}
