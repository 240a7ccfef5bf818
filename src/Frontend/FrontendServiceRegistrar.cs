/*
 * Registers the frontend helper services as scoped, so each Blazor circuit gets its own instances.
 */
using AdIntegration.Frontend.Services;

namespace AdIntegration.Frontend;

internal static class FrontendServiceRegistrar
{
    public static IServiceCollection AddFrontendServices(this IServiceCollection services)
    {
        return services
            .AddScoped<DialogServiceHelper>()
            .AddScoped<RedirectUrlService>();
    }
}
