/*
 * Tests of the account pages. A running test gateway is driven over HTTP for sign-in, sign-out and
 * language switching. bUnit renders the Info page for a fake authorized user.
 */
using System.Net;
using System.Security.Claims;
using AdIntegration.Frontend.Pages.Account;
using Bunit;

namespace AdIntegration.Tests;

public class AccountTests
{
    [Fact]
    public async Task LocalhostAdminSignsInSeesInfoAndSignsOut()
    {
        await using var gateway = await TestGateway.StartAsync();
        using var client = gateway.CreateClient();

        // Without a session, the protected page redirects to login and carries the return url.
        var anonymous = await client.GetAsync("/account/info");
        Assert.Equal(HttpStatusCode.Redirect, anonymous.StatusCode);
        Assert.StartsWith("/account/login?returnurl=", anonymous.Headers.Location!.PathAndQuery.ToLowerInvariant());

        // Signing in through the LocalhostImplicit scheme returns straight to returnUrl, and the
        // same client stays signed in afterwards.
        var login = await client.GetAsync("/account/externallogin/LocalhostImplicit?returnUrl=/account/info");
        Assert.Equal(HttpStatusCode.Redirect, login.StatusCode);
        Assert.Equal("/account/info", login.Headers.Location!.OriginalString);
        Assert.Contains("Hello: Localhost", await client.GetStringAsync("/account/info"));

        // After logout the same client is redirected again, which shows the session ended.
        var logout = await client.GetAsync("/account/logout");
        Assert.Equal("/account/login", logout.Headers.Location!.AbsolutePath);
        Assert.Equal(HttpStatusCode.Redirect, (await client.GetAsync("/account/info")).StatusCode);
    }

    /// <summary>
    /// An absolute url to another host is replaced by the root, so only local redirects are
    /// followed.
    /// </summary>
    [Theory]
    [InlineData("/account/info", "/account/info")]
    [InlineData("https://elsewhere.example/steal", "/")]
    public async Task ChangeLanguageSetsCultureCookieAndRedirectsLocallyOnly(string redirectUrl, string expected)
    {
        await using var gateway = await TestGateway.StartAsync();
        using var client = gateway.CreateClient();

        var response = await client.GetAsync($"/change_language?langCode=en-US&redirectUrl={Uri.EscapeDataString(redirectUrl)}");

        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        Assert.Equal(expected, response.Headers.Location!.OriginalString);
        // The cookie value is c=en-US|uic=en-US, URL-encoded, so it sets both the culture and the
        // UI culture.
        Assert.Contains(response.Headers.GetValues("Set-Cookie"), c => c.StartsWith(".AspNetCore.Culture=c%3Den-US%7Cuic%3Den-US"));
    }

    [Fact]
    public async Task InfoListsRolesAndTheRolesExcludedByTheProvider()
    {
        await using var context = TestGateway.CreateContext(TestGateway.NewFolder());
        // One role, one claim under invalid_role and an e-mail claim, so both role lists and the
        // e-mail should appear.
        context.AddAuthorization().SetAuthorized("alice").SetClaims(
            new Claim(ClaimTypes.Role, "Users"), new Claim("invalid_role", "Excluded"), new Claim("email", "alice@corp"));

        var cut = context.Render<Info>();

        // The first card lists the granted roles and the second the excluded ones; they are found
        // by MudBlazor grid classes.
        var roleCards = cut.FindAll(".mud-grid-item.mud-grid-item-md-6");
        Assert.Contains("Users", roleCards[0].TextContent);
        Assert.Contains("Excluded", roleCards[1].TextContent);
        Assert.Contains("alice@corp", cut.Markup);
    }
}
