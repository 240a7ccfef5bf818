/*
 * Builds a signed JWT for a user name from the configuration held by TokenConfigManager, and
 * returns null when no configuration is available. The expiration text is parsed into a span and
 * corrected when it is invalid or zero. That span is applied both before and after the current
 * time. The configured key is Base64-decoded into a symmetric signing key.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;

namespace AdIntegration.Backend.JwtToken;

internal sealed class DefaultJwtTokenGeneratorService : IJwtTokenGeneratorService
{
    private const string _defaultSigningAlgorithm = "HS256";

    private readonly TokenConfigManager _tokenConfigManager;
    private readonly ILogger<DefaultJwtTokenGeneratorService> _logger;

    public DefaultJwtTokenGeneratorService(TokenConfigManager tokenConfigManager, ILogger<DefaultJwtTokenGeneratorService> logger)
    {
        _tokenConfigManager = tokenConfigManager;
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task<string?> GetJwtTokenAsync(string username)
    {
        var configuration = await _tokenConfigManager.GetConfigurationAsync();
        if (configuration is null)
        {
            return null;
        }

        // TryParse accepts forms like "[d.]hh:mm[:ss]", so "00:05:00" is five minutes, while a
        // bare "30" parses as thirty days, not seconds.
        if (!TimeSpan.TryParse(configuration.TokenExpiration, out var tokenExpiration))
        {
            _logger.LogWarning("Invalid token epiration '{Expiration}'. Expiration is set to 30 seconds!", configuration.TokenExpiration);
            tokenExpiration = TimeSpan.FromSeconds(30);
        }

        if (tokenExpiration == TimeSpan.Zero)
        {
            _logger.LogWarning("Token cannot be created already expired! Set expiration to 1 second to ensure token creation!");
            tokenExpiration = TimeSpan.FromSeconds(1);
        }

        var utcNow = DateTimeOffset.UtcNow;
        // With a five-minute span issued at 12:00, nbf is 11:55 and exp is 12:05. The token is
        // therefore valid for twice the span, and a receiver whose clock runs up to one span
        // behind still accepts it.
        var notBefore = utcNow - tokenExpiration;
        var expiredTime = utcNow + tokenExpiration;

        var jwtHandler = new JwtSecurityTokenHandler();
        // Key must be Base64 text, or Convert.FromBase64String throws a FormatException that
        // leaves this method. A blank SigningAlgorithm falls back to HS256.
        var descriptor = new SecurityTokenDescriptor
        {
            Subject = new ClaimsIdentity([
                new Claim("sub", username),
            ]),
            Audience = configuration.Audience,
            Issuer = configuration.Issuer,
            IssuedAt = utcNow.UtcDateTime,
            NotBefore = notBefore.UtcDateTime,
            Expires = expiredTime.UtcDateTime,
            SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(Convert.FromBase64String(configuration.Key)), string.IsNullOrWhiteSpace(configuration.SigningAlgorithm) ? _defaultSigningAlgorithm : configuration.SigningAlgorithm)
        };

        var securityToken = jwtHandler.CreateToken(descriptor);
        return jwtHandler.WriteToken(securityToken);
    }
}
