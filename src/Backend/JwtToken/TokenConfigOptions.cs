/*
 * Holds the token settings that TokenConfigManager stores and DefaultJwtTokenGeneratorService
 * reads. Every value, including the flag-like ones, is a string that defaults to empty.
 */
using System.Text.Json.Serialization;
using AdIntegration.Backend.Json;

namespace AdIntegration.Backend.JwtToken;

public sealed class TokenConfigOptions
{
    public string BaseUri { get; set; } = "";

    /// <summary>
    /// Read through LaxBooleanJsonConverter, yet kept as a string property.
    /// </summary>
    [JsonConverter(typeof(LaxBooleanJsonConverter))]
    public string AcceptAll { get; set; } = "";

    /// <summary>
    /// Copies member by member. A new property must be added here too, or it shows as empty to
    /// everyone reading through TokenConfigManager, which hands out clones. Strings are immutable,
    /// so a shallow copy is enough.
    /// </summary>
    public TokenConfigOptions Clone()
    {
        return new TokenConfigOptions
        {
            BaseUri = BaseUri,
            AcceptAll = AcceptAll,
            Key = Key,
            Audience = Audience,
            Issuer = Issuer,
            RedirectParameter = RedirectParameter,
            TokenParameter = TokenParameter,
            TokenExpiration = TokenExpiration,
            UseUserPrincipalName = UseUserPrincipalName,
            SigningAlgorithm = SigningAlgorithm
        };
    }

    public string Key { get; set; } = "";

    public string SigningAlgorithm { get; set; } = "";

    public string Issuer { get; set; } = "";

    public string Audience { get; set; } = "";
    public string TokenParameter { get; set; } = "";
    public string RedirectParameter { get; set; } = "";
    /// <summary>
    /// Parsed as a TimeSpan by the token generator; text that fails to parse becomes 30 seconds.
    /// </summary>
    public string TokenExpiration { get; set; } = "";

    [JsonConverter(typeof(LaxBooleanJsonConverter))]
    public string UseUserPrincipalName { get; set; } = "";
}
