/*
 * Drives a full OpenID Connect sign-in against an in-process StandIn web app and the real gateway,
 * both on https, then checks what the gateway does with the signed-in user. StartAsync starts both
 * apps and writes two Entra ID provider entries and token settings into a fresh store folder
 * before it starts the gateway. SignInAsync then follows the browser's path of redirects and form
 * posts with one client that keeps cookies. Each test passes its own RoleOptions: an allowed user
 * must see name and roles and be forwarded with a token, and a user without the required role must
 * be sent to access_denied.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using AdIntegration.Backend.Authentication.Options;
using AdIntegration.Backend.Authentication.Options.Abstract;
using AdIntegration.Backend.JwtToken;
using EntraIdStandIn;
using Microsoft.AspNetCore.Builder;

namespace AdIntegration.Tests;

/// <summary>
/// Signs in through the Entra ID stand-in over https, as a browser does. The development certificate
/// must be trusted (SSL_CERT_DIR, as .ci/run sets it).
/// </summary>
public class EntraIdSignInTests
{
    private static async Task<(WebApplication StandIn, TestGateway Gateway, HttpClient Client)> StartAsync(RoleOptions roleOptions)
    {
        // Port 0 lets the OS choose a free port, and the real port is read back from Urls once the
        // app has started.
        var standIn = StandIn.Create(["--urls=https://127.0.0.1:0"]);
        await standIn.StartAsync();
        var instance = $"https://localhost:{new Uri(standIn.Urls.First()).Port}/";

        // Both stores are written into this folder before TestGateway.StartAsync is given it, so
        // the gateway starts on these settings.
        var dir = TestGateway.NewFolder();
        // What the Provider page stores for an Entra ID entry with these fields.
        // Two active entries with their own tenants: each must sign in through its own callback.
        await TestGateway.AuthManager(Path.Combine(dir, "providers.store.bin")).PersistConfigurationAfterRestartAsync(new AuthOptions
        {
            OpenIdProviders = [.. new[] { ("corp", "Corp"), ("corp2", "Second Tenant") }.Select(p => new OpenIdProviderOptions
            {
                WellKnownProvider = WellKnownProvider.EntraId,
                Metadata = { Name = p.Item1, DisplayName = p.Item2 },
                Options = { Authority = $"{instance}{Guid.NewGuid()}/v2.0", ClientId = Guid.NewGuid().ToString(), ClientSecret = "secret", Scopes = ["openid", "profile", "offline_access", "user.read"], ResponseType = "code" },
                RoleOptions = roleOptions,
                ClaimOptions = { UsernameClaim = "preferred_username" },
            })]
        });
        await TestGateway.TokenManager(Path.Combine(dir, "token.config.bin")).PersistConfigurationAsync(new TokenConfigOptions
        {
            BaseUri = "https://app.example/", AcceptAll = "False", Key = Convert.ToBase64String(new byte[32]), SigningAlgorithm = "HS256",
            TokenParameter = "token", RedirectParameter = "target", TokenExpiration = "00:01:00"
        });
        // This https URL is appended after TestGateway's own http URL, and the later command-line
        // value for the same key wins.
        var gateway = await TestGateway.StartAsync(dir, "--urls=https://127.0.0.1:0");
        // Redirects are not followed, so each Location header can be checked. The shared cookie
        // container carries both the gateway's and the StandIn's cookies from one step to the
        // next.
        var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() })
        {
            BaseAddress = new UriBuilder(gateway.BaseUri) { Host = "localhost" }.Uri
        };
        return (standIn, gateway, client);
    }

    /// <summary>
    /// Collects every name="x" value="y" pair in the HTML by regex, HTML-decodes the values and
    /// then appends the extra pairs. For example, name="state" value="a&amp;amp;b" becomes the
    /// field state=a&amp;b.
    /// </summary>
    private static FormUrlEncodedContent HiddenFields(string html, params (string, string)[] more) =>
        new(Regex.Matches(html, "name=\"(\\w+)\" value=\"([^\"]*)\"")
            .Select(m => new KeyValuePair<string, string>(m.Groups[1].Value, HttpUtility.HtmlDecode(m.Groups[2].Value)))
            .Concat(more.Select(p => new KeyValuePair<string, string>(p.Item1, p.Item2))));

    /// <summary>
    /// The login link, the stand-in's form, the form_post back, and the redirect that follows.
    /// </summary>
    private static async Task SignInAsync(HttpClient client, string provider, string userName, string roles)
    {
        // The gateway answers the login link with a redirect to the provider's authorize endpoint.
        var challenge = await client.GetAsync($"/account/externallogin/{provider}?returnUrl=/account/info");
        Assert.Equal(HttpStatusCode.Redirect, challenge.StatusCode);
        var authorizeUrl = challenge.Headers.Location!;
        var signInPage = await client.GetStringAsync(authorizeUrl);
        // The sign-in page is posted back to the same authorize URL with its hidden fields plus
        // username and roles. The reply is a form_post page that targets the gateway's callback.
        var posted = await (await client.PostAsync(authorizeUrl, HiddenFields(signInPage, ("username", userName), ("roles", roles)))).Content.ReadAsStringAsync();
        // The callback URL comes from the form's action attribute and is HTML-decoded, because any
        // & in it is written as &amp;.
        var callback = HttpUtility.HtmlDecode(Regex.Match(posted, "action=\"([^\"]+)\"").Groups[1].Value);

        // Posting the hidden fields to the callback finishes the sign-in. The gateway then
        // redirects to an external-login step, which in turn redirects to the returnUrl.
        var signedIn = await client.PostAsync(callback, HiddenFields(posted));
        Assert.Equal(HttpStatusCode.Redirect, signedIn.StatusCode);
        var external = await client.GetAsync(signedIn.Headers.Location);
        Assert.Equal("/account/info", external.Headers.Location!.OriginalString);
    }

    [Fact]
    public async Task UserSignsInSeesNameAndRolesAndIsForwardedWithToken()
    {
        // All users are allowed and all admins denied, so alice signs in as a plain user whatever
        // roles she is given.
        var (standIn, gateway, client) = await StartAsync(new RoleOptions { UserRoleMode = RoleMode.AllowAll, AdminRoleMode = RoleMode.DenyAll });
        await using var _ = standIn;
        await using var __ = gateway;

        // "corp2" selects the second entry, which checks that a non-first entry completes the
        // sign-in through its own callback.
        await SignInAsync(client, "corp2", "alice", "Users");

        var info = await client.GetStringAsync("/account/info");
        Assert.Contains("Hello: alice", info);
        Assert.Contains("Users", info);
        var forward = await client.GetAsync("/?target=" + Uri.EscapeDataString("https://app.example/home"));
        Assert.Equal(HttpStatusCode.Redirect, forward.StatusCode);
        Assert.StartsWith("https://app.example/home?token=", forward.Headers.Location!.OriginalString);
        // The token's subject has to be the user name taken from the preferred_username claim.
        var token = HttpUtility.ParseQueryString(forward.Headers.Location.Query)["token"]!;
        Assert.Equal("alice", new JwtSecurityToken(token).Subject);
    }

    [Fact]
    public async Task UserWithoutAnAllowedRoleIsRefused()
    {
        // Only the role "Users" is allowed, and bob is given an empty roles string, so he holds no
        // role.
        var (standIn, gateway, client) = await StartAsync(new RoleOptions { UserRoleMode = RoleMode.Allow, UserRoles = ["Users"], AdminRoleMode = RoleMode.DenyAll });
        await using var _ = standIn;
        await using var __ = gateway;

        // The sign-in itself still completes; the refusal only shows up when the user asks to be
        // forwarded.
        await SignInAsync(client, "corp", "bob", "");

        var forward = await client.GetAsync("/?target=" + Uri.EscapeDataString("https://app.example/home"));
        Assert.Equal(HttpStatusCode.Redirect, forward.StatusCode);
        Assert.Equal("/access_denied", forward.Headers.Location!.AbsolutePath);
    }
}
