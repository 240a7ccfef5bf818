using AdIntegration.Frontend.Services;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace AdIntegration.Frontend.Pages.Account;

[Authorize]
[Route("/account/logout")]
public partial class Logout
{
}
