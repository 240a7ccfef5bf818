/*
 * Dialog code-behind that returns a settings string to whoever opened it: Submit closes the
 * cascaded dialog with an Ok result carrying the text, and Cancel closes it without one.
 */
using AdIntegration.Backend.Validation;
using AdIntegration.Frontend.Common.Constants;
using AdIntegration.Frontend.Pages.Config.TokenConfig.Model;
using AdIntegration.Frontend.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace AdIntegration.Frontend.Pages.Config.TokenConfig.Dialog;

[Authorize]
public partial class ImportFromSettingsStringDialog : ComponentBase
{
    [CascadingParameter] private MudDialogInstance DialogInstance { get; set; }
    
    /// <summary>
    /// Starts empty, so Submit with no input returns an empty string.
    /// </summary>
    private string _settingsToken = "";

    public void Submit() => DialogInstance.Close(DialogResult.Ok(_settingsToken));

    public void Cancel() => DialogInstance.Cancel();
}
