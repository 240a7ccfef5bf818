/*
 * Binds TokenConfigManagerOptions to the "JwtToken" section. It registers TokenConfigManager once
 * for the whole application and creates a new generator for each resolution.
 */
using Microsoft.Extensions.Options;

namespace AdIntegration.Backend.JwtToken;

public static class TokenConfigRegistrar
{
    public static WebApplicationBuilder SetupTokenConfig(this WebApplicationBuilder builder)
    {
        builder.Services
            .AddOptions()
            .Configure<TokenConfigManagerOptions>(builder.Configuration.GetSection("JwtToken"));

        // Must stay a singleton: separate instances would each hold their own cache and semaphore
        // and could write the file at the same time.
        builder.Services.AddSingleton<TokenConfigManager>();
        builder.Services.AddTransient<IJwtTokenGeneratorService, DefaultJwtTokenGeneratorService>();

        return builder;
    }
}
