namespace AdIntegration.Backend.JwtToken;

public interface IJwtTokenGeneratorService
{
    /// <summary>
    /// Creates a signed JWT for the user name from the current token settings; null when no
    /// settings can be loaded.
    /// </summary>
    Task<string?> GetJwtTokenAsync(string username);
}
