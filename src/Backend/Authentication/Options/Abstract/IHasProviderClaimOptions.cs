/*
 * Gives a provider's ClaimOptions, the claim mapping it is configured with.
 */
namespace AdIntegration.Backend.Authentication.Options.Abstract;

public interface IHasProviderClaimOptions
{
    ClaimOptions ClaimOptions { get; }
}
