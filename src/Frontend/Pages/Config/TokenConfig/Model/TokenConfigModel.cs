/*
 * Form model for token settings that converts to and from TokenConfigOptions, which holds the same
 * settings as text. ToOptions turns the bool, enum and TimeSpan into strings, and FromOptions
 * parses them back, using fixed defaults where parsing fails.
 */
using System.ComponentModel.DataAnnotations;
using AdIntegration.Backend.JwtToken;

namespace AdIntegration.Frontend.Pages.Config.TokenConfig.Model;

public class TokenConfigModel
{
    public string BaseUri { get; set; } = "";
    [Required] public string Key { get; set; } = "";
    public string Issuer { get; set; } = "";
    public string Audience { get; set; } = "";
    public bool AcceptAll { get; set; } = false;
    [Required] public string TokenParameter { get; set; } = "";
    [Required] public string RedirectParameter { get; set; } = "";
    [Required] public TokenSignatureAlgorithm SigningAlgorithm { get; set; }
    [Required] public TimeSpan TokenExpiration { get; set; }

    /// <summary>
    /// TimeSpan.ToString uses the constant format, so 30 seconds becomes "00:00:30", which
    /// TimeSpan.TryParse in FromOptions reads back.
    /// </summary>
    internal TokenConfigOptions ToOptions()
    {
        return new TokenConfigOptions
        {
            BaseUri = BaseUri,
            AcceptAll = AcceptAll.ToString(),
            Audience = Audience,
            Issuer = Issuer,
            Key = Key,
            RedirectParameter = RedirectParameter,
            SigningAlgorithm = SigningAlgorithm.ToString(),
            TokenExpiration = TokenExpiration.ToString(),
            TokenParameter = TokenParameter
        };
    }

    internal static TokenConfigModel FromOptions(TokenConfigOptions options)
    {
        // Null, empty or unparseable text yields false; "True" and "true" both give true.
        var acceptAll = bool.TryParse(options.AcceptAll, out var acceptAllBool) && acceptAllBool;

        // A missing or unparseable expiration falls back to 30 seconds.
        var tokenExpiration = TimeSpan.TryParse(options.TokenExpiration, out var resultTimeSpan)
            ? resultTimeSpan
            : TimeSpan.FromSeconds(30);

        // Enum.TryParse matches member names case-sensitively and also accepts numeric strings; on
        // failure the algorithm defaults to HS512.
        var signingAlgorithm = Enum.TryParse<TokenSignatureAlgorithm>(options.SigningAlgorithm, out var resultEnum)
            ? resultEnum
            : TokenSignatureAlgorithm.HS512;

        return new TokenConfigModel()
        {
            AcceptAll = acceptAll,
            Audience = options.Audience,
            BaseUri = options.BaseUri,
            Issuer = options.Issuer,
            Key = options.Key,
            RedirectParameter = options.RedirectParameter,
            SigningAlgorithm = signingAlgorithm,
            TokenExpiration = tokenExpiration,
            TokenParameter = options.TokenParameter
        };
    }
}
