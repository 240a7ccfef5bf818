/*
 * Code-behind for a MudBlazor dialog that edits Entra ID provider settings passed in by the
 * caller. Submitting validates the form, and a valid model closes the dialog with that model as an
 * Ok result. An invalid model shows a localized error snackbar in Add or Edit mode, but still
 * closes with Ok in View mode. Cancel closes the dialog as cancelled, and a helper maps each role
 * mode to localized help text.
 */
using System.ComponentModel.DataAnnotations;
using AdIntegration.Backend.Authentication.Options;
using AdIntegration.Frontend.Common;
using AdIntegration.Frontend.Common.Dialog;
using AdIntegration.Frontend.Pages.Config.ProviderConfig.Models;
using AdIntegration.Frontend.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace AdIntegration.Frontend.Pages.Config.ProviderConfig.Dialog;

[Authorize]
public partial class EditEntraIdProviderSettingsDialog : EditDialogBase
{
    [Inject] private IStringLocalizer<Provider> Localizer { get; set; } = null!;

    [CascadingParameter] public MudDialogInstance Dialog { get; set; } = null!;

    /// <summary>
    /// The Ok result hands back this same instance.
    /// </summary>
    [Parameter] [EditorRequired] public EntraIdProviderSettingsModel Model { get; set; }

    private MudForm _form;

    private async Task SubmitAsync()
    {
        // Validation is awaited first so that IsValid reflects the current field values.
        await _form.Validate();

        if (_form.IsValid)
            Dialog?.Close(DialogResult.Ok(Model));
        else
            switch (Mode)
            {
                case EditDialogMode.Add:
                    Snackbar.Add(Localizer["Failed to add provider. Provided data is not valid!"], Severity.Error);
                    break;

                case EditDialogMode.Edit:
                    Snackbar.Add(Localizer["Failed to edit provider. Provided data is not valid!"], Severity.Error);
                    break;

                // In View mode, failed validation does not block closing.
                case EditDialogMode.View:
                    Dialog?.Close(DialogResult.Ok(Model));
                    break;
            }
    }

    private void Cancel()
    {
        Dialog?.Cancel();
    }

    protected override void OnParametersSet()
    {
        base.OnParametersSet();
    }

    private string GetRoleModeHelpText(RoleMode mode)
    {
        // Any RoleMode value not listed gets empty help text.
        return mode switch
        {
            RoleMode.AllowAll => Localizer["Forward is allowed for all user. Defined roles will be ignored"],
            RoleMode.Allow => Localizer["Forward is only allowed for user with defined roles"],
            RoleMode.Deny => Localizer["Forward is allowed for all user, except defined roles"],
            RoleMode.DenyAll => Localizer["Forward is not allowed. Defined roles are ignored!"],
            _ => ""
        };
    }
}
