/*
 * Admin-only page that edits the token settings through TokenConfigManager. Options are loaded
 * into a TokenConfigModel that the form binds to, and the model is turned back into options on
 * save. Saving happens only after the form validates. An imported settings string must parse and
 * be confirmed before it replaces the model.
 */
using AdIntegration.Backend.JwtToken;
using AdIntegration.Frontend.Common.Constants;
using AdIntegration.Frontend.Pages.Config.TokenConfig.Dialog;
using AdIntegration.Frontend.Pages.Config.TokenConfig.Model;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace AdIntegration.Frontend.Pages.Config.TokenConfig;

[Authorize]
[Authorize(GlobalConstants.Policies.IsAdmin)]
[Route("/config/token")]
public partial class Token
{
    [Inject] private TokenConfigManager TokenConfigManager { get; set; } = null!;
    [Inject] private IStringLocalizer<Token> Localizer { get; set; } = null!;

    private TokenConfigModel Model { get; set; } = new();
    private MudForm _form = null!;
    private bool _loading = true;

    protected override Task OnInitializedAsync() => LoadAsync(loadFromFile: false);

    /// <summary>
    /// Reset shows the settings in use; Reload reads the store file again.
    /// </summary>
    private async Task LoadAsync(bool loadFromFile)
    {
        // When the manager returns null, default options fill the form, so the page never binds to
        // a null model.
        Model = TokenConfigModel.FromOptions(await TokenConfigManager.GetConfigurationAsync(loadFromFile) ?? new TokenConfigOptions());
        _loading = false;
    }

    private Task ReloadAsync() => LoadAsync(loadFromFile: true);

    private Task ResetAsync() => LoadAsync(loadFromFile: false);

    private async Task SaveAsync()
    {
        // Validate must run before IsValid is read, so that the check covers the current field
        // values.
        await _form.Validate();
        if (!_form.IsValid)
        {
            Snackbar.Add(Localizer["Failed to save settings. Provided data is not valid!"], Severity.Error);
            return;
        }

        await TokenConfigManager.PersistConfigurationAsync(Model.ToOptions());
        Snackbar.Add(Localizer["Settings saved!"], Severity.Success);
    }

    /// <summary>
    /// The imported values fill the form only after a confirmation; they are not saved.
    /// </summary>
    private async Task ImportAsync()
    {
        var dialog = await DialogService.ShowAsync<ImportFromSettingsStringDialog>(Localizer["Import settings string"]);
        // A cancelled dialog, or a result that is not a string, ends the import silently.
        if (await dialog.Result is not { Canceled: false, Data: string settingsString })
        {
            return;
        }

        // A string the manager cannot parse gives null; an error message is shown and the form
        // keeps its values.
        if (TokenConfigManager.GetFromSettingsString(settingsString) is not { } options)
        {
            Snackbar.Add(Localizer["The settings string is not valid!"], Severity.Error);
            return;
        }

        if (await DialogServiceHelper.ShowConfirmationDialogAsync(Localizer["Import settings string"],
                Localizer["Replace the values in the form with the imported ones?"]))
        {
            Model = TokenConfigModel.FromOptions(options);
        }
    }
}
