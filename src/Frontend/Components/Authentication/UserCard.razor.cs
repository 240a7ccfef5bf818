/*
 * Shows a compact card with an initials avatar on a per-user color, plus the display name and
 * email. The data comes from UserInfoProviderOverride when it is set, otherwise from the injected
 * frontend provider. It is loaded once after the first render, and a second render displays it.
 * Dense only reduces the header padding.
 */
using AdIntegration.Backend.Security;
using AdIntegration.Backend.Validation;
using AdIntegration.Frontend.Common.Constants;
using AdIntegration.Frontend.Services;
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Authorization;

namespace AdIntegration.Frontend.Components.Authentication;
[Authorize]
public class UserCard : ComponentBase
{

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

   /// <summary>
   /// LoginDisplay passes its own provider here; when null, the injected frontend provider is used.
   /// </summary>
   [Parameter]
   public IUserInfoProvider? UserInfoProviderOverride {get;set;}

   [Parameter]
   public bool Dense { get; set; }

   /// <summary>
   /// These stay empty until LoadUserDataAsync runs, so the first render shows a blank name, email
   /// and avatar.
   /// </summary>
   private string DisplayName { get; set; } = string.Empty;
   private string Email { get; set; } = string.Empty;
   private string FirstLetters { get; set; } = string.Empty;
   private string UserColorHex { get; set; } = string.Empty;

   private Task LoadUserDataAsync()
   {
      // The override is read only once after the first render; changing the parameter later does
      // not reload the values.
      var ui = UserInfoProviderOverride ?? UserInfo;
      Email = ui.GetEmail();
      DisplayName = ui.GetDisplayName();
      FirstLetters = ui.GetFirstLetters();
      UserColorHex = ui.GetUserColorHex();
      // Required because changes made in OnAfterRenderAsync do not trigger a render on their own.
      StateHasChanged();
      return Task.CompletedTask;
   }

   protected override async Task OnAfterRenderAsync(bool firstRender)
   {
      if (firstRender)
      {
         await LoadUserDataAsync();
      }
      await base.OnAfterRenderAsync(firstRender);
   }

   /// <summary>
   /// Sequence numbers must stay constant per source position so the renderer can diff the tree
   /// between renders.
   /// </summary>
   protected override void BuildRenderTree(RenderTreeBuilder builder)
   {
      builder.OpenComponent<MudCard>(0);
      builder.AddComponentParameter(1, "Elevation", 0);
      builder.AddComponentParameter(2, "Square", true);
      builder.AddAttribute(3, "ChildContent", (RenderFragment)(cardBuilder =>
      {
         cardBuilder.OpenComponent<MudCardHeader>(4);
         // Dense true gives the header "pa-1" padding; false passes an empty class string.
         cardBuilder.AddComponentParameter(5, "Class", Dense ? "pa-1" : "");
         cardBuilder.AddAttribute(6, "CardHeaderAvatar", (RenderFragment)(avatarBuilder =>
         {
            avatarBuilder.OpenComponent<MudAvatar>(7);
            avatarBuilder.AddComponentParameter(8, "Size", Size.Medium);
            // The color is appended without a space, so "#3a7bd5" gives "background:#3a7bd5".
            avatarBuilder.AddComponentParameter(9, "Style", "background:" + UserColorHex);
            avatarBuilder.AddAttribute(10, "ChildContent", (RenderFragment)(lettersBuilder => lettersBuilder.AddContent(11, FirstLetters)));
            avatarBuilder.CloseComponent();
         }));
         cardBuilder.AddAttribute(12, "CardHeaderContent", (RenderFragment)(contentBuilder =>
         {
            // The name gets overflow-auto and can scroll, while the email gets overflow-hidden and
            // is clipped when too long.
            contentBuilder.OpenComponent<MudText>(13);
            contentBuilder.AddComponentParameter(14, "Typo", Typo.body2);
            contentBuilder.AddComponentParameter(15, "Class", "overflow-auto");
            contentBuilder.AddAttribute(16, "ChildContent", (RenderFragment)(nameBuilder => nameBuilder.AddContent(17, DisplayName)));
            contentBuilder.CloseComponent();

            contentBuilder.OpenComponent<MudText>(18);
            contentBuilder.AddComponentParameter(19, "Typo", Typo.caption);
            contentBuilder.AddComponentParameter(20, "Class", "overflow-hidden");
            contentBuilder.AddAttribute(21, "ChildContent", (RenderFragment)(emailBuilder => emailBuilder.AddContent(22, Email)));
            contentBuilder.CloseComponent();
         }));
         cardBuilder.CloseComponent();
      }));
      builder.CloseComponent();
   }
}
