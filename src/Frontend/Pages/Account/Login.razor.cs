/*
 * Login page code-behind that runs once after the first render. It loads the active authentication
 * providers, hides the localhost admin provider from remote callers, and sorts the rest by a fixed
 * rank. It then either shows the list or, when exactly one provider remains, sends the browser
 * straight to its external login URL. Helpers give each provider a display label and an optional
 * brand icon.
 */
using System.Collections.Immutable;

using AdIntegration.Backend.Authentication;
using AdIntegration.Backend.Authentication.Options;
using AdIntegration.Backend.Authentication.Options.Abstract;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;
using MudBlazor;

namespace AdIntegration.Frontend.Pages.Account;

[Authorize]
[AllowAnonymous]
[Route("/account/login")]
public partial class Login
{
    [Inject] private IHttpContextAccessor HttpContextAccessor { get; set; } = default!;
    [Inject] private AuthConfigManager AuthConfigManager { get; set; } = default!;

    private bool _loading = true;
    private IReadOnlyCollection<IHasProviderMetadata> Providers { get; set; } = [];

    [Parameter]
    [SupplyParameterFromQuery]
    public string? ReturnUrl { get; set; }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            var context = HttpContextAccessor.HttpContext;
            // A caller counts as local when its remote IP equals the server's local IP or is a
            // loopback address; with no HttpContext or no remote IP it is treated as remote.
            var isLocal =  context is not null 
            && context.Connection.RemoteIpAddress is not null 
            && (context.Connection.RemoteIpAddress.Equals(context.Connection.LocalIpAddress)
                            || System.Net.IPAddress.IsLoopback(context.Connection.RemoteIpAddress));

            var providers = await AuthConfigManager.GetConfiguredActiveProvidersAsync();
            // Ranks are localhost admin 0, Windows 1, Entra ID OpenID 3 and everything else 10;
            // OrderBy is stable, so providers with equal ranks keep the order the manager
            // returned.
            Providers = providers
                .Where(p => p is not LocalhostAdminProviderOptions || isLocal)
                .OrderBy(prov => prov switch
                {
                    LocalhostAdminProviderOptions => 0,
                    WindowsAuthProviderOptions => 1,
                    OpenIdProviderOptions
                    {
                        WellKnownProvider: WellKnownProvider.EntraId
                    } => 3,
                    _ => 10
                })
                .ToImmutableList();

            // Auto-redirect if only one provider
            if (Providers.Count == 1)
            {
                // Returning here leaves _loading true, so the loading state stays up while the
                // forced navigation takes over.
                await HandleLoginAsync(Providers.First().Metadata.Name);
                return;
            }

            _loading = false;
            StateHasChanged();
        }

        await base.OnAfterRenderAsync(firstRender);
    }

    private Task HandleLoginAsync(string providerName)
    {
        var context = HttpContextAccessor.HttpContext;
        if (context == null)
            return Task.CompletedTask;

        // An empty or blank ReturnUrl becomes "/", which encodes to %2F, so the query string stays
        // well formed.
        var returnUrl = System.Web.HttpUtility.UrlEncode(string.IsNullOrWhiteSpace(ReturnUrl) ? "/" : ReturnUrl);

        var loginUrl = $"/account/externallogin/{providerName}?returnUrl={returnUrl}";

        Navigator.NavigateTo(loginUrl, forceLoad: true);
        return Task.CompletedTask;
    }

    private string GetProviderName(IAuthConfigProvider provider)
    {
        // Labels fall back in order: DisplayName, then Name, then a fixed label chosen by provider
        // type.
        if (!string.IsNullOrWhiteSpace(provider.Metadata.DisplayName))
            return provider.Metadata.DisplayName;

        if (!string.IsNullOrWhiteSpace(provider.Metadata.Name))
            return provider.Metadata.Name;

        return provider switch
        {
            LocalhostAdminProviderOptions => "Localhost",
            WindowsAuthProviderOptions => "Windows",
            OpenIdProviderOptions { WellKnownProvider: WellKnownProvider.EntraId } => "Entra ID",
            _ => "<unkown"
        };
    }

    /// <summary>
    /// Only Entra ID has a brand icon; any other well-known provider yields null.
    /// </summary>
    private static string? GetOIDCProviderIcon(OpenIdProviderOptions options)
    {
        switch (options.WellKnownProvider)
        {
            case WellKnownProvider.EntraId:
                return Icons.Custom.Brands.MicrosoftAzure;
        }

        return null;
    }
}
