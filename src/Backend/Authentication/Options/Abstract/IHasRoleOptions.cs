/*
 * Gives a provider's RoleOptions, which decide who counts as admin or user.
 */
namespace AdIntegration.Backend.Authentication.Options.Abstract;

public interface IHasRoleOptions
{
    RoleOptions RoleOptions { get; }
}
