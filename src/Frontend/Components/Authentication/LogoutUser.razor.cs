/*
 * Signs the user out of the cookie authentication scheme when an HTTP context exists, then reloads
 * the login page in full.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;

namespace AdIntegration.Frontend.Components.Authentication;

public class LogoutUser : ComponentBase
{
   [Inject]
   private IHttpContextAccessor HttpContextAccessor { get; set; } = null!;

   [Inject]
   private NavigationManager Navigator { get; set; } = null!;

   protected override async Task OnInitializedAsync()
   {
      // Without an HTTP context, neither the sign-out nor the redirect happens.
      if( HttpContextAccessor.HttpContext is not null )
      {
         var ctx = HttpContextAccessor.HttpContext;
         await ctx.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);
         Navigator.NavigateTo("/account/login", true); 
      }
      
      await base.OnInitializedAsync();
   }
}
