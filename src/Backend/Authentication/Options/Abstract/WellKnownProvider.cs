/*
 * The provider kinds a sign-in provider configuration can declare.
 */
namespace AdIntegration.Backend.Authentication.Options.Abstract;

public enum WellKnownProvider
{
    Localhost,
    Windows,
    EntraId
}
