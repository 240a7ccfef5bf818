/*
 * Runs an external sign-in as a routed page. It checks the provider name against the registered
 * authentication schemes and challenges that scheme while the request is not yet authenticated.
 * When the provider returns here, it copies the claims into a new identity, signs that identity in
 * under the cookie scheme and redirects. The return address travels through the challenge in the
 * authentication properties and is checked with IsLocalUrl both on entry and after coming back;
 * any address that fails the check becomes "/".
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using AdIntegration.Backend.Validation;
using AdIntegration.Frontend.Services;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.Negotiate;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using MudBlazor;
using System.Security.Claims;
using System.Security.Principal;
using System.Text;
using System.Web;

namespace AdIntegration.Frontend.Pages.Account;

/// <summary>
/// AllowAnonymous lets unauthenticated requests reach this page despite Authorize, so the page
/// itself can issue the challenge.
/// </summary>
[Authorize]
[AllowAnonymous]
[Route("/account/externallogin/{ProviderName}")]
public class ExternalLogin : ComponentBase
{
    private static bool IsLocalUrl(string? url)
    {
        if (string.IsNullOrEmpty(url) || url[0] != '/')
        {
            return false;
        }

        if (url.Length == 1)
        {
            return true;
        }

        return url[1] != '/' && url[1] != '\\' && !url.Any(char.IsControl);
    }

    /// <summary>
    /// The primary SID becomes the name identifier, the name claim is kept, and each group,
    /// translated to its account name, becomes a role claim. Returns false with an empty list when
    /// the principal or its identity is not a Windows type.
    /// </summary>
    [SupportedOSPlatform("windows")]
    private static bool TryGetClaimsByWindowsPrincipal(IPrincipal principal, out IEnumerable<Claim> claims)
    {
        var detectedClaims = new List<Claim>();
        claims = detectedClaims;
        var windowsPrincipal = principal as WindowsPrincipal;
        if (windowsPrincipal is null)
        {
            return false;
        }

        var windowsIdentity = windowsPrincipal.Identity as WindowsIdentity;
        if (windowsIdentity is null)
        {
            return false;
        }

        const string sidType = ClaimTypes.PrimarySid;
        const string nameType = ClaimTypes.Name;
        const string nameIdType = ClaimTypes.NameIdentifier;
        var sid = windowsPrincipal.FindFirstValue(sidType);

        if (sid is not null)
        {
            detectedClaims.Add(new Claim(nameIdType, sid));
        }

        var name = windowsPrincipal.FindFirstValue(nameType);
        if (name is not null)
        {
            detectedClaims.Add(new Claim(nameType, name));
        }

        // Groups may be null; then no role claims are added, but the method still returns true.
        var groups = windowsIdentity.Groups?.Translate(typeof(NTAccount));

        var roleClaims = groups is null ? [] : groups.Select(x => new Claim(ClaimTypes.Role, x.Value));
        detectedClaims.AddRange(roleClaims);
        return true;
    }
    [Inject]
        private IAuthenticationSchemeProvider SchemeProvider
        {
            get;
            set;
        } = null!;

        [Inject]
        private IHttpContextAccessor ContextAccessor
        {
            get;
            set;
        } = null!;

        [Inject]
        private ILogger<ExternalLogin> Logger
        {
            get;
            set;
        } = null!;

        [Parameter]
        public string ProviderName { get; set; } = "";

        [Parameter]
        [SupplyParameterFromQuery]
        public string ReturnUrl { get; set; } = "";
        protected override async Task OnParametersSetAsync()
        {
            var context = ContextAccessor.HttpContext;
            if (context is null)
            {
                return;
            }

            var redirectUrl = IsLocalUrl(ReturnUrl) ? ReturnUrl : "/";
            var allSchemes = (await SchemeProvider.GetAllSchemesAsync()).ToList();
            var cookieScheme = allSchemes.Find(x => x.Name.Equals(CookieAuthenticationDefaults.AuthenticationScheme));
            var windowsScheme = allSchemes.Find(x => x.Name.Equals("Windows"));
            var negotiateScheme = allSchemes.Find(x => x.Name.Equals(NegotiateDefaults.AuthenticationScheme));

            // The cookie scheme is removed so it can never be picked as a provider. When both
            // "Windows" and Negotiate are registered, only "Windows" stays selectable.
            if (cookieScheme is not null)
            {
                allSchemes.Remove(cookieScheme);
            }

            if (windowsScheme is not null && negotiateScheme is not null)
            {
                allSchemes.Remove(negotiateScheme);
            }

            // A name that matches no remaining scheme, such as the cookie scheme's own name, sends
            // the user to the login page.
            var schemeToUse = allSchemes.Find(x => x.Name.Equals(ProviderName));
            if (schemeToUse is null)
            {
                context.Response.Redirect("/account/login");
                return;
            }
            
            var authResult = await context.AuthenticateAsync(ProviderName);

            // After the provider round trip, the return address comes back from the properties
            // stored at challenge time. It is URL-decoded and checked again, so a non-local value
            // falls back to "/".
            if (authResult.Succeeded && authResult.Properties.Items.ContainsKey("returnUrl"))
            {
                var storedReturnUrl = HttpUtility.UrlDecode(authResult.Properties.Items["returnUrl"]);
                redirectUrl = IsLocalUrl(storedReturnUrl) ? storedReturnUrl! : "/";
            }

            // Not authenticated yet: challenge the scheme with RedirectUri pointing back at this
            // page, so the returning request reaches the sign-in steps below.
            if (authResult.Principal?.Identity?.IsAuthenticated is not true)
            {
                var authProps = new AuthenticationProperties
                {
                    RedirectUri = "/account/externallogin/" + ProviderName,
                    Items =
                    {
                        { "returnUrl", HttpUtility.UrlEncode(redirectUrl) },
                        { "preservedReturnUrl", Convert.ToBase64String(Encoding.Default.GetBytes(redirectUrl)) },
                    }
                };

                await context.ChallengeAsync(schemeToUse.Name, authProps);

                return;
            }

            // Passing the scheme name as the authentication type makes IsAuthenticated true on the
            // principal stored in the cookie.
            var claimsIdentity = new ClaimsIdentity(schemeToUse.Name);
            var cookieAuthProps = new AuthenticationProperties
            {
                RedirectUri = "/account/externallogin/" + ProviderName,
                Items =
                {
                    { "returnUrl", HttpUtility.UrlEncode(redirectUrl) },
                    { "preservedReturnUrl", Convert.ToBase64String(Encoding.Default.GetBytes(redirectUrl)) },
                }
            };

            // Off Windows, or when the principal is not a Windows one, the provider's claims are
            // copied unchanged.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
                && TryGetClaimsByWindowsPrincipal(authResult?.Principal, out var claims))
            {
                claimsIdentity.AddClaims(claims);
            }
            else
            {
                claimsIdentity.AddClaims(authResult.Principal.Claims);
            }

            await context.SignInAsync(scheme: CookieAuthenticationDefaults.AuthenticationScheme, principal: new ClaimsPrincipal(claimsIdentity),
                properties: cookieAuthProps);
            context.Response.Redirect(redirectUrl);
        }
    [Inject]
    private DialogServiceHelper DialogServiceHelper { get; set; } = null!;

    [Inject]
    private NavigationManager Navigator { get; set; } = null!;

    [Inject]
    private IValidationService Validator { get; set; } = null!;

    [Inject]
    private IDialogService DialogService { get; set; } = null!;

    [Inject]
    private ISnackbar Snackbar { get; set; } = null!;
}
