namespace AdIntegration.Backend.Authentication.Options.Abstract;

/// <summary>
/// A configured sign-in provider: its metadata, its kind and the scheme it registers.
/// </summary>
public interface IAuthConfigProvider : IHasProviderMetadata, IHasProviderConfigurator
{
    WellKnownProvider WellKnownProvider { get; }
}
