// A plain stand-in for the Entra ID sign-in service, for trying the gateway's Entra ID providers on
// a machine without it. For any tenant id in the path it serves the OpenID Connect discovery
// document, the signing keys and an authorization endpoint that asks for a user name and roles and
// answers with an RS256 id_token posted back to the redirect_uri (response type id_token, response
// mode form_post), or for response type code with a one-time code that the token endpoint redeems
// for that id_token (checking the PKCE verifier). There are no passwords, clients or consent:
// whoever types a name signs in.
using System.Collections.Concurrent;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace EntraIdStandIn;

public static class StandIn
{
    /// <summary>
    /// A new key is made at every start of the process, so id_tokens issued before a restart no
    /// longer validate.
    /// </summary>
    private static readonly RsaSecurityKey _signingKey = new(RSA.Create(2048)) { KeyId = Guid.NewGuid().ToString("N") };
    private static readonly ConcurrentDictionary<string, (string IdToken, string ClientId, string RedirectUri, string CodeChallenge)> _codes = new();

    public static Task Main(string[] args) => Create(args).RunAsync();

    public static WebApplication Create(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();

        // The issuer is built from the request's own scheme and host, where Entra ID names its
        // fixed sign-in host.
        app.MapGet("/{tenant}/v2.0/.well-known/openid-configuration", (HttpRequest request, string tenant) => Results.Json(new Dictionary<string, object>
        {
            ["issuer"] = Issuer(request, tenant),
            ["authorization_endpoint"] = $"{BaseUrl(request)}/{tenant}/oauth2/v2.0/authorize",
            ["token_endpoint"] = $"{BaseUrl(request)}/{tenant}/oauth2/v2.0/token",
            ["jwks_uri"] = $"{BaseUrl(request)}/{tenant}/discovery/v2.0/keys",
            ["response_types_supported"] = new[] { "code", "id_token" },
            ["response_modes_supported"] = new[] { "form_post" },
            ["subject_types_supported"] = new[] { "public" },
            ["id_token_signing_alg_values_supported"] = new[] { SecurityAlgorithms.RsaSha256 },
            ["scopes_supported"] = new[] { "openid", "profile", "email" },
        }));

        app.MapGet("/{tenant}/discovery/v2.0/keys", () =>
        {
            var jwk = JsonWebKeyConverter.ConvertFromRSASecurityKey(_signingKey);
            return Results.Json(new { keys = new[] { new { kty = jwk.Kty, use = "sig", alg = SecurityAlgorithms.RsaSha256, kid = jwk.Kid, n = jwk.N, e = jwk.E } } });
        });

        app.MapGet("/{tenant}/oauth2/v2.0/authorize", (HttpRequest request) =>
            CheckRequest(request.Query) ?? Html(
                $"""
                <h1>Entra ID stand-in: sign in</h1>
                <form method="post">
                {Hidden("client_id", request.Query["client_id"])}{Hidden("redirect_uri", request.Query["redirect_uri"])}
                {Hidden("response_type", request.Query["response_type"])}{Hidden("state", request.Query["state"])}{Hidden("nonce", request.Query["nonce"])}{Hidden("code_challenge", request.Query["code_challenge"])}
                <label>User name <input name="username" required autofocus></label>
                <label>Roles (comma-separated) <input name="roles"></label>
                <button type="submit">Sign in</button>
                </form>
                """));

        app.MapPost("/{tenant}/oauth2/v2.0/authorize", async (HttpRequest request, string tenant) =>
        {
            var form = await request.ReadFormAsync();
            if (CheckRequest(form) is { } error)
            {
                return error;
            }

            var userName = form["username"].ToString();
            var claims = new List<Claim>
            {
                new("sub", userName), new("name", userName), new("preferred_username", userName), new("nonce", form["nonce"].ToString()),
            };
            // Roles are taken as typed; Entra ID emits only the app roles assigned to the user.
            claims.AddRange(form["roles"].ToString().Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
                .Select(role => new Claim("roles", role)));
            var now = DateTime.UtcNow;
            // The token carries no tid or oid claim, which Entra ID id_tokens include.
            var idToken = new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
            {
                Issuer = Issuer(request, tenant),
                Audience = form["client_id"],
                Subject = new ClaimsIdentity(claims),
                IssuedAt = now,
                NotBefore = now,
                Expires = now.AddHours(1),
                SigningCredentials = new SigningCredentials(_signingKey, SecurityAlgorithms.RsaSha256),
            });

            var response = Hidden("id_token", idToken);
            if (form["response_type"] == "code")
            {
                var code = Base64UrlEncoder.Encode(RandomNumberGenerator.GetBytes(32));
                // Codes stay valid until redeemed, unlike Entra ID, whose codes expire after a few
                // minutes.
                _codes[code] = (idToken, form["client_id"].ToString(), form["redirect_uri"].ToString(), form["code_challenge"].ToString());
                response = Hidden("code", code);
            }

            return Html(
                $"""
                <form method="post" action="{HtmlEncoder.Default.Encode(form["redirect_uri"].ToString())}">
                {response}{Hidden("state", form["state"])}
                <noscript><button type="submit">Continue</button></noscript>
                </form>
                <script>document.forms[0].submit()</script>
                """);
        });

        // Redeems a code once, for the client and redirect_uri it was issued to, with the PKCE
        // verifier whose SHA-256 is the code_challenge (when one was sent).
        app.MapPost("/{tenant}/oauth2/v2.0/token", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            var verifier = form["code_verifier"].ToString();
            // No client secret is checked, which Entra ID requires from confidential clients.
            if (form["grant_type"] != "authorization_code" || !_codes.TryRemove(form["code"].ToString(), out var issued) ||
                issued.ClientId != form["client_id"] || issued.RedirectUri != form["redirect_uri"] ||
                (issued.CodeChallenge != "" && issued.CodeChallenge != Base64UrlEncoder.Encode(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)))))
            {
                return Results.Json(new { error = "invalid_grant" }, statusCode: StatusCodes.Status400BadRequest);
            }

            return Results.Json(new Dictionary<string, object>
            {
                ["token_type"] = "Bearer", ["expires_in"] = 3600, ["id_token"] = issued.IdToken,
                ["access_token"] = Base64UrlEncoder.Encode(RandomNumberGenerator.GetBytes(32)),
            });
        });

        return app;
    }

    private static string BaseUrl(HttpRequest request) => $"{request.Scheme}://{request.Host}";

    private static string Issuer(HttpRequest request, string tenant) => $"{BaseUrl(request)}/{tenant}/v2.0";

    /// <summary>
    /// An error page for a request without client_id or redirect_uri, or not for an id_token or a code.
    /// </summary>
    private static IResult? CheckRequest(IEnumerable<KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues>> parameters)
    {
        var values = parameters.ToDictionary(p => p.Key, p => p.Value.ToString());
        if (string.IsNullOrEmpty(values.GetValueOrDefault("client_id")) || string.IsNullOrEmpty(values.GetValueOrDefault("redirect_uri")))
        {
            return Html("<h1>Error</h1><p>client_id and redirect_uri are required.</p>", StatusCodes.Status400BadRequest);
        }

        return values.GetValueOrDefault("response_type") is "id_token" or "code"
            ? null
            : Html("<h1>Error</h1><p>Only the response types id_token and code are supported.</p>", StatusCodes.Status400BadRequest);
    }

    private static string Hidden(string name, string? value) =>
        $"""<input type="hidden" name="{name}" value="{HtmlEncoder.Default.Encode(value ?? "")}">""";

    private static IResult Html(string body, int statusCode = StatusCodes.Status200OK) =>
        Results.Content($"<!DOCTYPE html><html><body>{body}</body></html>", "text/html", statusCode: statusCode);
}
