/*
 * Tests RedirectUrlService directly on a token store in a fresh temp folder, and tests the
 * gateway's forward endpoint over HTTP. ServiceAsync persists the given settings first and then
 * builds the service and its JWT generator on that one TokenConfigManager, so each test runs on
 * exactly the settings it passed. The tests check the token in a successful redirect, the BaseUri
 * rule and its AcceptAll override, the error template for each failure, and that anonymous and
 * localhost-admin callers are not forwarded.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using AdIntegration.Backend.JwtToken;
using AdIntegration.Frontend.Services;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.IdentityModel.Tokens;

namespace AdIntegration.Tests;

public class ForwardTests
{
    /// <summary>
    /// Base64 signing key for HS384; the test decodes the same constant again to validate the token
    /// it receives.
    /// </summary>
    private const string Key = "c2VjcmV0LWtleS1vZi1hdC1sZWFzdC00OC1ieXRlcy1mb3ItaHMzODQtc2lnbmluZyE=";

    /// <summary>
    /// acceptAll is passed as text because TokenConfigOptions holds it as a string such as "False"
    /// or "True".
    /// </summary>
    private static async Task<RedirectUrlService> ServiceAsync(string key = Key, string acceptAll = "False")
    {
        var manager = TestGateway.TokenManager(Path.Combine(TestGateway.NewFolder(), "token.config.bin"));
        await manager.PersistConfigurationAsync(new TokenConfigOptions
        {
            BaseUri = "https://app.example/", AcceptAll = acceptAll, Key = key, SigningAlgorithm = "HS384", Issuer = "gateway",
            Audience = "app", TokenParameter = "token", RedirectParameter = "target", TokenExpiration = "00:05:00"
        });
        // The service and the generator share one manager, so both read the same stored settings.
        return new RedirectUrlService(manager, new DefaultJwtTokenGeneratorService(manager, NullLogger<DefaultJwtTokenGeneratorService>.Instance));
    }

    private static string Request(string target) => "https://gateway.example/?target=" + Uri.EscapeDataString(target);

    [Fact]
    public async Task RedirectCarriesAValidTokenForTheUserAndKeepsTheTargetsQuery()
    {
        var service = await ServiceAsync();

        var result = await service.GetRedirectUrlAsync(Request("https://app.example/start?page=2"), "alice");

        Assert.True(result.IsSuccess);
        // The target's existing query page=2 is kept, and token is appended after it with &.
        Assert.StartsWith("https://app.example/start?page=2&token=", result.RedirectUrl);
        var token = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(new Uri(result.RedirectUrl).Query)["token"].ToString();
        // With MapInboundClaims false, "sub" keeps its JWT name, so FindFirst("sub") finds it.
        // Validation checks issuer, audience, algorithm and signature against the settings that
        // were written.
        var principal = new JwtSecurityTokenHandler { MapInboundClaims = false }.ValidateToken(token, new TokenValidationParameters
        {
            ValidIssuer = "gateway", ValidAudience = "app", ValidAlgorithms = ["HS384"],
            IssuerSigningKey = new SymmetricSecurityKey(Convert.FromBase64String(Key))
        }, out _);
        Assert.Equal("alice", principal.FindFirst("sub")!.Value);
    }

    [Theory]
    [InlineData("False", false)]
    [InlineData("True", true)]
    public async Task TargetOutsideBaseUriIsRefusedUnlessAcceptAll(string acceptAll, bool accepted)
    {
        var service = await ServiceAsync(acceptAll: acceptAll);

        var result = await service.GetRedirectUrlAsync(Request("https://other.example/"), "alice");

        Assert.Equal(accepted, result.IsSuccess);
        if (!accepted)
        {
            Assert.Equal("Forwarding to '{0}' is not allowed!", result.ErrorMessageTemplate);
            Assert.Equal(["https://other.example/"], result.ErrorMessageParams);
        }
    }

    [Fact]
    public async Task MissingParameterInvalidUrlAndUnusableKeyFailWithTheirMessages()
    {
        var service = await ServiceAsync();
        // The first request has no target parameter, the second uses an ftp URL, and the third
        // uses a key that is not base64, so token creation fails.
        var missing = await service.GetRedirectUrlAsync("https://gateway.example/?other=1", "alice");
        var invalid = await service.GetRedirectUrlAsync(Request("ftp://app.example/file"), "alice");
        var badKey = await (await ServiceAsync(key: "not base64!")).GetRedirectUrlAsync(Request("https://app.example/"), "alice");

        Assert.Equal(("The parameter '{0}' with the target url is missing!", "target"), (missing.ErrorMessageTemplate, missing.ErrorMessageParams[0]));
        Assert.Equal("'{0}' is not a valid url!", invalid.ErrorMessageTemplate);
        Assert.Equal("The token could not be created: {0}", badKey.ErrorMessageTemplate);
        Assert.False(missing.IsSuccess || invalid.IsSuccess || badKey.IsSuccess);
    }

    [Fact]
    public async Task AnonymousIsSentToLoginAndTheLocalhostAdminIsNotForwarded()
    {
        // A gateway started on empty stores over plain http.
        await using var gateway = await TestGateway.StartAsync();
        using var client = gateway.CreateClient();
        const string forward = "/?target=https%3A%2F%2Fapp.example%2F";

        var anonymous = await client.GetAsync(forward);
        Assert.Equal(HttpStatusCode.Redirect, anonymous.StatusCode);
        // The forward path and query come back escaped inside ReturnUrl.
        Assert.Equal("/Account/Login?ReturnUrl=" + Uri.EscapeDataString(forward), anonymous.Headers.Location!.PathAndQuery);

        // The LocalhostImplicit login needs no form. The cookie it sets makes the next request
        // come from the localhost admin, who must not be forwarded.
        await client.GetAsync("/account/externallogin/LocalhostImplicit?returnUrl=/account/info");
        var admin = await client.GetAsync(forward);
        Assert.Equal(HttpStatusCode.Redirect, admin.StatusCode);
        Assert.Equal("/access_denied", admin.Headers.Location!.AbsolutePath);
    }
}
