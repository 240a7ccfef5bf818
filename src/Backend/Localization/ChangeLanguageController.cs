/*
 * Handles a GET that sets the culture cookie to the requested culture and redirects back. Any
 * redirect target is reduced to a local path first.
 */
using Microsoft.AspNetCore.Localization;
using Microsoft.AspNetCore.Mvc;

namespace AdIntegration.Backend.Localization;

[Route("change_language")]
[ApiController]
public class ChangeLanguageController : ControllerBase
{
    [HttpGet]
    public ActionResult Get([FromQuery]string langCode, [FromQuery]string? redirectUrl)
    {
        redirectUrl ??= "/";
        // An unknown culture name is answered with 400; the code is not checked against the
        // supported list.
        System.Globalization.CultureInfo newLanguage;
        try
        {
            newLanguage = System.Globalization.CultureInfo.GetCultureInfo(langCode);
        }
        catch (System.Globalization.CultureNotFoundException)
        {
            return BadRequest();
        }
        // The same culture is used both for formatting and for UI strings.
        Response.Cookies.Append(CookieRequestCultureProvider.DefaultCookieName, CookieRequestCultureProvider.MakeCookieValue(new RequestCulture(newLanguage, newLanguage)));
        // LocalRedirect throws for non-local URLs, so the target first passes through
        // GetLocalRedirectUrl, which only returns local paths or "/".
        return LocalRedirect(GetLocalRedirectUrl(redirectUrl));
    }

    private string GetLocalRedirectUrl(string redirectUrl)
    {
        if (Url.IsLocalUrl(redirectUrl))
        {
            return redirectUrl;
        }

        // An absolute http or https URL on the request's own host and port is reduced to its local
        // part. For example, an https URL on the current host with path /home, query ?tab=2 and
        // fragment #top becomes "/home?tab=2#top". Anything else goes to "/".
        if (Uri.TryCreate(redirectUrl, UriKind.Absolute, out var uri)
            && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
            && string.Equals(uri.Authority, Request.Host.Value, StringComparison.OrdinalIgnoreCase)
            && Url.IsLocalUrl(uri.PathAndQuery + uri.Fragment))
        {
            return uri.PathAndQuery + uri.Fragment;
        }

        return "/";
    }
}
