/*
 * Shows MudBlazor confirmation dialogs and turns the user's choice into a bool. Both public
 * methods pass a title and text to one generic helper. The helper opens the chosen dialog
 * component full screen with a close button and waits until the dialog is closed.
 */
using AdIntegration.Frontend.Components.Dialogs;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace AdIntegration.Frontend.Services;

public class DialogServiceHelper(IDialogService dialogService)
{
    private readonly IDialogService _dialogService = dialogService;

    private async ValueTask<bool> ShowSimpleConfirmationDialogAsync<T>(string title, string contentText)
        where T : IComponent
    {
        var parameters = new DialogParameters<T> { { "ContentText", contentText } };

        var options = new DialogOptions
        {
            CloseButton = true,
            MaxWidth = MaxWidth.ExtraSmall,
            FullScreen = true
        };

        var dialog = await _dialogService.ShowAsync<T>(title, parameters, options)
            .ConfigureAwait(false);

        var result = await dialog.Result
            .ConfigureAwait(false);

        // True only when a result exists and was not canceled; a null or canceled result yields
        // false.
        return result?.Canceled == false;
    }

    public async ValueTask<bool> ShowDeleteConfirmationDialogAsync(string title, string contentText)
    {
        return await ShowSimpleConfirmationDialogAsync<DeleteConfirmationDialog>(title, contentText)
            .ConfigureAwait(false);
    }

    public async ValueTask<bool> ShowConfirmationDialogAsync(string title, string contentText)
    {
        return await ShowSimpleConfirmationDialogAsync<ConfirmationDialog>(title, contentText)
            .ConfigureAwait(false);
    }
}
