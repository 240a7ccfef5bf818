/*
 * Gives a provider's metadata options, such as its configured name.
 */
namespace AdIntegration.Backend.Authentication.Options.Abstract;

public interface IHasProviderMetadata
{
    ProviderMetadataOptions Metadata { get; }
}
