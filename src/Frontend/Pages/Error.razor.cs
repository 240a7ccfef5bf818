using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace AdIntegration.Frontend.Pages;

[AllowAnonymous]
[Route("/Error")]
public partial class Error
{
}
