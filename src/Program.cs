/*
 * Builds and runs the web app: it registers Blazor server components, MudBlazor, frontend and
 * backend services, cookie authentication plus each configured provider, authorization policies
 * and localization, then wires the request pipeline. Authentication providers are read from the
 * Authentication configuration section before the app is built. OpenID providers that fail
 * validation are logged as critical and skipped rather than stopping startup. Main runs the app
 * until the shared restart token is canceled through RestartApplicationAsync, then waits for
 * shutdown and disposes the app. SetupApplicationAsync is public so the same setup can be built
 * without running it.
 */
using AdIntegration.Backend;
using AdIntegration.Backend.Authentication;
using AdIntegration.Backend.Authentication.Options;
using AdIntegration.Backend.Authentication.Options.Abstract;
using AdIntegration.Backend.Authentication.Options.Validators;
using AdIntegration.Backend.Authentication.Requirement;
using AdIntegration.Backend.JwtToken;
using AdIntegration.Backend.Localization;
using AdIntegration.Frontend;
using AdIntegration.Frontend.Common.Constants;
using AdIntegration.Frontend.Services;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.Extensions.Options;
using MudBlazor.Services;

namespace AdIntegration;

public static class Program
{
    /// <summary>
    /// Shared between Main, which runs the app until this token is canceled, and
    /// RestartApplicationAsync, which cancels it.
    /// </summary>
    private static CancellationTokenSource _restartToken = new();

    internal static async Task RestartApplicationAsync()
    {
        if (_restartToken is null) return;
        await _restartToken.CancelAsync().ConfigureAwait(false);
    }

    // for testing
    public static async Task<WebApplication> SetupApplicationAsync(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        // The authentication settings, then the token settings, are registered before any other
        // service.
        builder.SetupAuthenticationConfig().SetupTokenConfig();

        // Add services to the container.
        builder.Services.AddRazorComponents()
            .AddInteractiveServerComponents();

        builder.Services.AddControllers();
        builder.Services.AddHttpContextAccessor();

        builder.Services.AddMudServices(options =>
        {
            options.SnackbarConfiguration.PositionClass = "mud-snackbar-location-bottom-center";
            options.SnackbarConfiguration.NewestOnTop = false;
            options.SnackbarConfiguration.ShowCloseIcon = true;
            // Snackbars stay visible for 3000 ms, with 500 ms show and hide transitions.
            options.SnackbarConfiguration.VisibleStateDuration = 3000;
            options.SnackbarConfiguration.HideTransitionDuration = 500;
            options.SnackbarConfiguration.ShowTransitionDuration = 500;
            options.SnackbarConfiguration.SnackbarVariant = MudBlazor.Variant.Filled;
            options.SnackbarConfiguration.PreventDuplicates = false;
        });

        builder.Services.AddFrontendServices().AddBackendServices();
        builder.Services.AddCascadingAuthenticationState();
        // Both IIS option sets turn off automatic Windows authentication, so IIS does not set the
        // request user by itself and the cookie scheme registered below stays the default.
        builder.Services.Configure<IISOptions>(options =>
        {
            options.AuthenticationDisplayName = "Windows";
            options.AutomaticAuthentication = false;
        });
        builder.Services.Configure<IISServerOptions>(options =>
        {
            options.AuthenticationDisplayName = "Windows";
            options.AutomaticAuthentication = false;
        });

        // The Authentication section is read directly because the container is not built yet; when
        // the section is missing, Get returns null and default options are used instead.
        var authManagerOptions = builder.Configuration.GetSection("Authentication").Get<AuthConfigManagerOptions>();
        var authOptions = Options.Create(authManagerOptions ?? new AuthConfigManagerOptions());
        var authManager = new AuthConfigManager(authOptions, null);

        // The set of active providers is fixed at startup; each one adds its own scheme to
        // authBuilder in the loop below.
        var providers = await authManager.GetConfiguredActiveProvidersAsync();

        // Cookies are the default scheme, and forbidden requests are redirected to /access_denied.
        var authBuilder = builder.Services
            .AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme)
            .AddCookie(options => { options.AccessDeniedPath = "/access_denied"; });

        // A provider is built early only to log during startup, and disposed when setup ends; the
        // real container comes from builder.Build later.
        await using var startupServices = builder.Services.BuildServiceProvider();
        var startupLogger = startupServices
            .GetRequiredService<Microsoft.Extensions.Logging.ILogger<Startup>>();
        var validator = new OpenIdProviderOptionsValidator();

        foreach (var provider in providers)
        {
            // Only OpenID provider options are validated; any other provider type goes straight to
            // ConfigureProvider.
            if (provider is OpenIdProviderOptions oidcOptions)
            {
                var validationResult = validator.Validate(oidcOptions);

                if (!validationResult.IsValid)
                {
                    foreach (var error in validationResult.Errors)
                        startupLogger.LogCritical("Cannot add {Name} as provider: {Error}", oidcOptions.Metadata.Name,
                            error.ErrorMessage);
                    // Every validation error is logged before the provider is skipped, so the app
                    // still starts without that provider.
                    continue;
                }
            }


            provider.ConfigureProvider(authBuilder);
        }

        // Each policy holds a single requirement, and a request passes only when a registered
        // handler marks that requirement as succeeded.
        builder.Services.AddAuthorizationBuilder()
            .AddPolicy(GlobalConstants.Policies.IsAdmin,
                policy => { policy.AddRequirements(new IsAdminRequirement()); })
            .AddPolicy(GlobalConstants.Policies.IsUser,
                policy => { policy.AddRequirements(new IsUserRequirement()); })
            .AddPolicy(GlobalConstants.Policies.CanForward,
                policy => { policy.AddRequirements(new CanForwardAuthentication()); });

        builder.Services.AddLocalization(options => options.ResourcesPath = LocalizationConstants.ResourcesPath)
            .AddRequestLocalization(options =>
                {
                    // The same codes serve as UI cultures for resource lookup and as cultures for
                    // formatting; with parent fallback, a regional culture such as de-AT can fall
                    // back to de when only de is listed.
                    var supportedLanguages = LocalizationConstants.SupportedLanguages.Select(x => x.Code).ToArray();
                    options.AddSupportedUICultures(supportedLanguages);
                    options.AddSupportedCultures(supportedLanguages);
                    options.FallBackToParentUICultures = true;
                    options.FallBackToParentCultures = true;
                }
            );


        var app = builder.Build();

        // Configure the HTTP request pipeline.
        if (!app.Environment.IsDevelopment()) app.UseExceptionHandler("/Error");


        // Localization runs first so the request culture is set for everything later in the
        // pipeline.
        app.UseRequestLocalization();
        app.UseStaticFiles();

        app.UseRouting();
        app.UseAntiforgery();

        // Authentication must run before authorization so policies see the signed-in user.
        app.UseAuthentication();
        app.UseAuthorization();


        app.MapControllers();

        app.MapRazorComponents<App>()
            .AddInteractiveServerRenderMode();

        return app;
    }

    public static async Task Main(string[] args)
    {
        var app = await SetupApplicationAsync(args).ConfigureAwait(false);
        try
        {
            // Returns once the restart token is canceled or the host is stopped in another way.
            await app.RunAsync(_restartToken.Token);

            await app.WaitForShutdownAsync();
        }
        finally
        {
            if (app is not null) await app.DisposeAsync();
        }
    }

    // WebApplicationBuilder requires a "real" class for resolving dependency
    // this class can be used as a ILogger<Startup> since it is a real class
    private class Startup;
}
