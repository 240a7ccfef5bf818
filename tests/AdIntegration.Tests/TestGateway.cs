/*
 * Starts the real gateway app on a loopback port, with its provider and token stores in a given or
 * new temp folder. It also builds managers and bUnit contexts on those same files. StartAsync
 * passes the store paths and any extra arguments on the command line, starts the app and then
 * reads BaseUri from the bound URLs, so App and BaseUri are set only once it returns. AuthManager
 * and TokenManager create standalone managers that can seed or read a store without the app
 * running.
 */
using System.Net;
using AdIntegration.Backend;
using AdIntegration.Backend.Authentication;
using AdIntegration.Backend.JwtToken;
using AdIntegration.Frontend;
using Bunit;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor.Services;

namespace AdIntegration.Tests;

/// <summary>
/// The real app from Program.SetupApplicationAsync on 127.0.0.1, with its stores in a temporary
/// folder.
/// </summary>
internal sealed class TestGateway : IAsyncDisposable
{
    public string ProviderStore { get; }
    public string TokenStore { get; }
    public WebApplication App { get; private set; } = null!;
    public Uri BaseUri { get; private set; } = null!;

    private TestGateway(string dir)
    {
        ProviderStore = Path.Combine(dir, "providers.store.bin");
        TokenStore = Path.Combine(dir, "token.config.bin");
    }

    /// <summary>
    /// Each call creates a new, uniquely named folder under the temp directory.
    /// </summary>
    public static string NewFolder() => Directory.CreateTempSubdirectory("gateway-test").FullName;

    public static async Task<TestGateway> StartAsync(string? dir = null, params string[] args)
    {
        // A null dir gets a new folder; passing a dir lets callers seed the stores first.
        var gateway = new TestGateway(dir ?? NewFolder());
        // args go last, so a caller's --urls replaces the http URL here, because the later value
        // for a key wins.
        gateway.App = await Program.SetupApplicationAsync([
            "--applicationName=AdIntegration", "--urls=http://127.0.0.1:0",
            $"--Authentication:ConfigFilePath={gateway.ProviderStore}", $"--JwtToken:ConfigFilePath={gateway.TokenStore}",
            ..args]);
        await gateway.App.StartAsync();
        // The first bound URL carries the real port that port 0 resolved to.
        gateway.BaseUri = new Uri(gateway.App.Urls.First());
        return gateway;
    }

    /// <summary>
    /// Turns off automatic redirects and keeps a cookie container, so tests can see each redirect
    /// and keep the sign-in cookie.
    /// </summary>
    public HttpClient CreateClient() =>
        new(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() }) { BaseAddress = BaseUri };

    public async ValueTask DisposeAsync() => await App.DisposeAsync();

    public static AuthConfigManager AuthManager(string path) =>
        new(Microsoft.Extensions.Options.Options.Create(new AuthConfigManagerOptions { ConfigFilePath = path }));

    public static TokenConfigManager TokenManager(string path) =>
        new(Microsoft.Extensions.Options.Options.Create(new TokenConfigManagerOptions { ConfigFilePath = path }));

    /// <summary>
    /// A bUnit context with the services the app registers for its pages, on stores in dir.
    /// </summary>
    public static BunitContext CreateContext(string dir)
    {
        // The first render of a page in a test run can take more than bUnit's default second.
        BunitContext.DefaultWaitTimeout = TimeSpan.FromSeconds(10);
        var context = new BunitContext();
        // Loose mode answers JS interop calls that were not set up with default values instead of
        // failing.
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        context.Services.AddMudServices();
        context.Services.AddLocalization();
        context.Services.AddHttpContextAccessor();
        // Both managers point at the store files in dir, so pages read and write the same files
        // the test seeds or inspects.
        context.Services.AddSingleton(AuthManager(Path.Combine(dir, "providers.store.bin")));
        context.Services.AddSingleton(TokenManager(Path.Combine(dir, "token.config.bin")));
        context.Services.AddFrontendServices().AddBackendServices();
        return context;
    }
}
