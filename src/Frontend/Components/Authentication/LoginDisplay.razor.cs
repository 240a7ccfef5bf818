/*
 * Renders, for authorized users, an avatar showing the user's initials on a per-user color. The
 * avatar opens a menu with the user card and entries for the account info page and logout.
 * Initials and color come from the frontend user-info provider and are read only after the first
 * render. A second render then shows them. The same provider is handed to the embedded UserCard,
 * so both show one user's data.
 */
using AdIntegration.Backend.Security;
using AdIntegration.Backend.Validation;
using AdIntegration.Frontend.Common.Constants;
using AdIntegration.Frontend.Services;
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;

namespace AdIntegration.Frontend.Components.Authentication;
[Authorize]
public class LoginDisplay : ComponentBase
{
   [Inject]
   private IStringLocalizer<LoginDisplay> Localizer { get; set; } = null!;

   [Inject]
   private DialogServiceHelper DialogServiceHelper { get; set; } = null!;

   [Inject]
   private NavigationManager Navigator { get; set; } = null!;

   [Inject]
   private IValidationService Validator { get; set; } = null!;

   [Inject]
   private IDialogService DialogService { get; set; } = null!;

   [Inject]
   private ISnackbar Snackbar { get; set; } = null!;

   [Inject]
   private IFrontendUserInfoProvider UserInfo { get; set; } = null!;

   [Inject]
   private NavigationManager NavigationManager { get; set; } = null!;

   /// <summary>
   /// Empty until the first render completes, so the initial avatar has no letters and no
   /// background color.
   /// </summary>
   private string FirstLetters { get; set; } = string.Empty;
   private string UserColorHex { get; set; } = string.Empty;

   /// <summary>
   /// Loads user data once, after the first render rather than during initialization. Later renders
   /// reuse the stored values.
   /// </summary>
   protected override async Task OnAfterRenderAsync(bool firstRender)
   {
      if (firstRender)
      {
         await LoadUserDataAsync(); 
      }
      await base.OnAfterRenderAsync(firstRender);
   }

   /// <summary>
   /// Runs synchronously despite its Task signature; StateHasChanged is needed because values set
   /// in OnAfterRenderAsync are not rendered otherwise.
   /// </summary>
   private Task LoadUserDataAsync()
   {
      FirstLetters = UserInfo.GetFirstLetters();
      UserColorHex = UserInfo.GetUserColorHex();
      StateHasChanged();
      return Task.CompletedTask;
   }

   private void HandleInfoClick()
   {
      // Navigates inside the running app without a full page load.
      NavigationManager.NavigateTo("/account/info");
   }
   private void HandleLogoutClick()
   {
      // forceLoad makes the browser request the logout page from the server, so LogoutUser runs
      // with an HTTP context and can remove the cookie.
      NavigationManager.NavigateTo("/account/logout", true);
   }

   /// <summary>
   /// Builds the markup by hand; the numbers passed to the builder are sequence numbers that must
   /// stay fixed per source position, because the renderer diffs them between renders.
   /// </summary>
   protected override void BuildRenderTree(RenderTreeBuilder builder)
   {
      builder.OpenComponent<AuthorizeView>(0);
      // The menu is produced only inside the Authorized fragment of AuthorizeView, so users who
      // are not signed in see nothing here.
      builder.AddAttribute(1, "Authorized", (RenderFragment<AuthenticationState>)(authState => menuBuilder =>
      {
         menuBuilder.OpenComponent<MudMenu>(2);
         menuBuilder.AddComponentParameter(3, "AnchorOrigin", Origin.TopRight);
         menuBuilder.AddComponentParameter(4, "Dense", true);
         menuBuilder.AddComponentParameter(5, "Class", "mt-1 ml-4");
         menuBuilder.AddAttribute(6, "ActivatorContent", (RenderFragment)(activatorBuilder =>
         {
            activatorBuilder.OpenComponent<MudAvatar>(7);
            // The color string is appended as given, so before loading the style is "background: "
            // with no value.
            activatorBuilder.AddComponentParameter(8, "Style", "background: " + UserColorHex);
            activatorBuilder.AddAttribute(9, "ChildContent", (RenderFragment)(avatarBuilder => avatarBuilder.AddContent(10, FirstLetters)));
            activatorBuilder.CloseComponent();
         }));
         menuBuilder.AddAttribute(11, "ChildContent", (RenderFragment)(itemsBuilder =>
         {
            itemsBuilder.OpenComponent<UserCard>(12);
            // Passes this component's provider so the card shows the same user as the avatar.
            itemsBuilder.AddComponentParameter(13, "UserInfoProviderOverride", UserInfo);
            itemsBuilder.CloseComponent();

            itemsBuilder.OpenComponent<MudDivider>(14);
            itemsBuilder.CloseComponent();

            itemsBuilder.OpenComponent<MudListItem<string>>(15);
            // Menu texts come from the localizer with the keys Info and Logout; a missing resource
            // yields the key itself as the text.
            itemsBuilder.AddComponentParameter(16, "Text", Localizer["Info"].Value);
            itemsBuilder.AddComponentParameter(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleInfoClick));
            itemsBuilder.AddComponentParameter(18, "Icon", Icons.Material.Filled.Person);
            itemsBuilder.CloseComponent();

            itemsBuilder.OpenComponent<MudDivider>(19);
            itemsBuilder.CloseComponent();

            itemsBuilder.OpenComponent<MudListItem<string>>(20);
            itemsBuilder.AddComponentParameter(21, "Text", Localizer["Logout"].Value);
            itemsBuilder.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleLogoutClick));
            itemsBuilder.AddComponentParameter(23, "Icon", Icons.Material.Filled.Logout);
            itemsBuilder.AddComponentParameter(24, "IconColor", Color.Error);
            itemsBuilder.CloseComponent();
         }));
         menuBuilder.CloseComponent();
      }));
      builder.CloseComponent();
   }
}
