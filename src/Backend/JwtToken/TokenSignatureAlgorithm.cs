namespace AdIntegration.Backend.JwtToken;

/// <summary>
/// The names are the algorithm names handed to the signing credentials. Numbered from 1, so an
/// unset value is the only empty one.
/// </summary>
public enum TokenSignatureAlgorithm
{
    HS256 = 1,
    HS384,
    HS512
}
