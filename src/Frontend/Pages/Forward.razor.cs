/*
 * Landing page that asks RedirectUrlService for the forwarding url of the current request. On
 * success it leaves the app for that url; on failure it keeps the result with its message.
 */
using AdIntegration.Backend.Security;
using AdIntegration.Frontend.Common.Constants;
using AdIntegration.Frontend.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace AdIntegration.Frontend.Pages;

/// <summary>
/// Forwards the signed-in user to the target url of the request's query, with a token.
/// </summary>
[Authorize]
[Authorize(GlobalConstants.Policies.IsUser)]
[Authorize(GlobalConstants.Policies.CanForward)]
[Route("/")]
public partial class Forward
{
    [Inject] private RedirectUrlService RedirectUrlService { get; set; } = null!;
    [Inject] private IFrontendUserInfoProvider UserInfo { get; set; } = null!;
    [Inject] private IStringLocalizer<Forward> Localizer { get; set; } = null!;

    private RedirectUrlResult? _result;

    protected override async Task OnInitializedAsync()
    {
        // An identity without a name passes an empty user name on.
        _result = await RedirectUrlService.GetRedirectUrlAsync(Navigator.Uri, UserInfo.Principal.Identity?.Name ?? "");
        if (_result.IsSuccess)
        {
            // forceLoad makes the browser load the target itself, since it lies outside this app.
            Navigator.NavigateTo(_result.RedirectUrl, forceLoad: true);
        }
    }
}
