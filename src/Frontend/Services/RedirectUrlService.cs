using AdIntegration.Backend.JwtToken;
using Microsoft.AspNetCore.WebUtilities;

namespace AdIntegration.Frontend.Services;

/// <summary>
/// Builds the redirect that forwards a signed-in user to the target application with a token.
/// </summary>
public class RedirectUrlService(TokenConfigManager tokenConfigManager, IJwtTokenGeneratorService tokenGenerator)
{
    /// <summary>
    /// Reads the target url from the query parameter that the token settings name, checks it
    /// against BaseUri unless AcceptAll is set, and adds the user's token under TokenParameter.
    /// </summary>
    public async Task<RedirectUrlResult> GetRedirectUrlAsync(string requestUri, string userName)
    {
        var options = await tokenConfigManager.GetConfigurationAsync() ?? new TokenConfigOptions();
        var query = QueryHelpers.ParseQuery(new Uri(requestUri).Query);
        if (!query.TryGetValue(options.RedirectParameter, out var values) || string.IsNullOrWhiteSpace(values))
        {
            return RedirectUrlResult.Fail("The parameter '{0}' with the target url is missing!", options.RedirectParameter);
        }

        var targetUrl = values.ToString();
        if (!Uri.TryCreate(targetUrl, UriKind.Absolute, out var targetUri)
            || (targetUri.Scheme != Uri.UriSchemeHttp && targetUri.Scheme != Uri.UriSchemeHttps))
        {
            return RedirectUrlResult.Fail("'{0}' is not a valid url!", targetUrl);
        }

        var acceptAll = bool.TryParse(options.AcceptAll, out var acceptAllBool) && acceptAllBool;
        if (!acceptAll && !targetUrl.StartsWith(options.BaseUri, StringComparison.OrdinalIgnoreCase))
        {
            return RedirectUrlResult.Fail("Forwarding to '{0}' is not allowed!", targetUrl);
        }

        string? token;
        try
        {
            token = await tokenGenerator.GetJwtTokenAsync(userName);
        }
        catch (Exception e)
        {
            return RedirectUrlResult.Fail("The token could not be created: {0}", e.Message);
        }

        if (token is null)
        {
            return RedirectUrlResult.Fail("The token could not be created: {0}", "no token settings");
        }

        return RedirectUrlResult.Ok(QueryHelpers.AddQueryString(targetUrl, options.TokenParameter, token));
    }
}
