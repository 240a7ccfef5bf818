using Microsoft.AspNetCore.Authentication;

namespace AdIntegration.Backend.Authentication.Options.Abstract;

public interface IHasProviderConfigurator
{
    /// <summary>
    /// Registers the provider's authentication scheme at startup.
    /// </summary>
    void ConfigureProvider(AuthenticationBuilder authBuilder);
}
