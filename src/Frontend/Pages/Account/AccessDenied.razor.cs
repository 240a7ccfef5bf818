/*
 * Code-behind for the /access_denied page, which requires an authenticated user, injects a
 * localizer, and binds the raw ReturnUrl query value to RedirectUrlRaw.
 */
using AdIntegration.Frontend.Services;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace AdIntegration.Frontend.Pages.Account;

[Authorize]
[Route("/access_denied")]
public partial class AccessDenied
{
    [Inject] private IStringLocalizer<AccessDenied> Localizer { get; set; } = default!;

    [Parameter][SupplyParameterFromQuery(Name = "ReturnUrl")] public string? RedirectUrlRaw { get; set; }
}
