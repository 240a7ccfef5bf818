/*
 * Carries either a redirect URL or an error message template with its format arguments. Ok and
 * Fail set IsSuccess so callers know which half is filled, while the other half keeps its empty
 * defaults.
 */
namespace AdIntegration.Frontend.Services;

public record RedirectUrlResult
{
    public string RedirectUrl { get; init; } = string.Empty;
    public string ErrorMessageTemplate { get; init; } = string.Empty;
    public object[] ErrorMessageParams { get; init; } = Array.Empty<object>();
    public bool IsSuccess { get; init; } = false;

    public static RedirectUrlResult Ok(string redirectUrl)
    {
        return new RedirectUrlResult { RedirectUrl = redirectUrl, IsSuccess = true };
    }

    public static RedirectUrlResult Fail(string errorMessage, params object[] parameters)
    {
        return new RedirectUrlResult
            { ErrorMessageTemplate = errorMessage, ErrorMessageParams = parameters, IsSuccess = false };
    }
}
