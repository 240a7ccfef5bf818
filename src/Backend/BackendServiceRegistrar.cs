/*
 * Registers backend services for dependency injection. It adds a singleton LifetimeService, scoped
 * validation using every validator found in Program's assembly (internal ones included), and
 * cascading authentication state. It also adds two keyed user-info providers, each exposed again
 * through a backend or frontend interface.
 */
using AdIntegration.Backend.Security;
using AdIntegration.Backend.Shutdown;
using AdIntegration.Backend.Validation;
using FluentValidation;

namespace AdIntegration.Backend;

internal static class BackendServiceRegistrar
{
    public static IServiceCollection AddBackendServices(this IServiceCollection services)
    {
        return services
            .AddSingleton<LifetimeService>()
            .AddScoped<IValidationService, FluentValidationService>()
            .AddValidatorsFromAssemblyContaining(typeof(Program), ServiceLifetime.Scoped, includeInternalTypes: true)
            .AddCascadingAuthenticationState()
            .AddKeyedScoped<IUserInfoProvider, HttpContextUserInfoProvider>("userinfo.backend")
            .AddKeyedScoped<IUserInfoProvider, AuthStateUserInfoProvider>("userinfo.frontend")
            .AddScoped<IBackendUserInfoProvider>(b => (IBackendUserInfoProvider)b.GetKeyedService<IUserInfoProvider>("userinfo.backend")!)
            .AddScoped<IFrontendUserInfoProvider>(b => (IFrontendUserInfoProvider)b.GetKeyedService<IUserInfoProvider>("userinfo.frontend")!);
    }
}
