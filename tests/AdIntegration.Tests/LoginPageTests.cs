/*
 * Renders the Login page in bUnit with a hand-built HttpContext whose remote address decides which
 * providers the page offers. A loopback caller sees both Localhost and Windows buttons. A remote
 * caller is navigated straight to the only other provider's external-login link, with the
 * returnUrl passed on.
 */
using System.Net;
using AdIntegration.Frontend.Pages.Account;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace AdIntegration.Tests;

public class LoginPageTests
{
    private static BunitContext CreateContext(string remoteAddress)
    {
        var context = TestGateway.CreateContext(TestGateway.NewFolder());
        var httpContext = new DefaultHttpContext();
        // The local address is fixed, so only the remote address varies between the tests.
        httpContext.Connection.RemoteIpAddress = IPAddress.Parse(remoteAddress);
        httpContext.Connection.LocalIpAddress = IPAddress.Parse("10.0.0.1");
        context.Services.GetRequiredService<IHttpContextAccessor>().HttpContext = httpContext;
        return context;
    }

    [Fact]
    public async Task ListsLocalhostAndWindowsForLoopbackCaller()
    {
        await using var context = CreateContext("127.0.0.1");

        var cut = context.Render<Login>();

        cut.WaitForAssertion(() =>
        {
            Assert.Contains("Login as Localhost", cut.Markup);
            Assert.Contains("Login with Windows", cut.Markup);
        });
    }

    [Fact]
    public async Task RemoteCallerGoesStraightToTheOnlyOtherProvider()
    {
        await using var context = CreateContext("10.0.0.2");

        var navigator = context.Services.GetRequiredService<NavigationManager>();
        // The current URI is set before rendering so the page can read returnUrl from it; the
        // expected link shows it re-escaped in lower case.
        navigator.NavigateTo("/account/login?returnUrl=%2Faccount%2Finfo");

        var cut = context.Render<Login>();

        cut.WaitForAssertion(() => Assert.EndsWith("/account/externallogin/Windows?returnUrl=%2faccount%2finfo", navigator.Uri));
    }
}
