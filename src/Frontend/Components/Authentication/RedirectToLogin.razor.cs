/*
 * Sends the browser to the login page with a full reload, passing the current base-relative path,
 * URL-encoded, as returnUrl.
 */
using Microsoft.AspNetCore.Components;

namespace AdIntegration.Frontend.Components.Authentication;
public class RedirectToLogin : ComponentBase
{
   [Inject]
   private NavigationManager NavigationManager { get; set; } = null!;

   protected override async Task OnInitializedAsync()
   {
      string returnUrl = NavigationManager.ToBaseRelativePath(NavigationManager.Uri);
      // At the app root the path is empty and becomes "/", giving returnUrl=%2f; a path
      // "admin/users" gives "admin%2fusers".
      if (string.IsNullOrWhiteSpace(returnUrl))
         returnUrl = "/";
      returnUrl = System.Web.HttpUtility.UrlEncode( returnUrl );
      await Task.Yield();
      NavigationManager.NavigateTo("/account/login?returnUrl=" + returnUrl, true);
   }
}
