/*
 * Renders the delete variant of the confirmation dialog for MudBlazor's dialog service: a title
 * row with a delete icon and the shared delete title, the caller's ContentText as the body, and
 * Cancel and Delete buttons. Pressing Delete closes the dialog with an Ok result carrying true,
 * and pressing Cancel closes it as canceled; both go through the cascaded dialog instance. The
 * code that opened the dialog therefore decides what to delete only after awaiting that result. It
 * differs from the plain confirmation dialog in the title row and in the error-coloured,
 * delete-labelled confirm button.
 */
using AdIntegration.Frontend.Services;
using AdIntegration.Frontend.Common.Constants;
using AdIntegration.Backend.Validation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using MudBlazor;


namespace AdIntegration.Frontend.Components.Dialogs;

[Authorize]
public class DeleteConfirmationDialog : ComponentBase
{

    private const string DeleteIconSvg = Icons.Material.Filled.Delete;
    private const string CancelIconSvg = Icons.Material.Filled.Cancel;
    private const string CheckIconSvg = Icons.Material.Filled.Check;

    #region URIs & Final, Injected Variables

    /// <summary>
    /// The dialog provider cascades this value, and it is null unless the component is opened as a
    /// dialog; in that case Submit and Cancel would throw.
    /// </summary>
    [CascadingParameter]
    private MudDialogInstance DialogInstance { get; set; }

    [Inject]
    private DialogServiceHelper DialogServiceHelper { get; set; }

    [Inject]
    private NavigationManager Navigator { get; set; }

    [Inject]
    private IValidationService Validator { get; set; }

    [Inject]
    private IDialogService DialogService { get; set; }

    [Inject]
    private ISnackbar Snackbar { get; set; }

    #endregion


    #region Bindable Properties

    [Parameter]
    public string ContentText { get; set; }

    #endregion


    #region Overrides

    /// <summary>
    /// Sequence numbers run from 0 to 28 in source order and must stay fixed for each call site so
    /// Blazor can diff renders; new frames need new numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);

        builder.AddAttribute(1, "TitleContent", (RenderFragment)(title =>
        {
            title.OpenComponent<MudText>(2);
            title.AddComponentParameter(3, "Typo", Typo.h6);
            title.AddAttribute(4, "ChildContent", (RenderFragment)(text =>
            {
                text.OpenComponent<MudIcon>(5);
                text.AddComponentParameter(6, "Icon", DeleteIconSvg);
                // These are MudBlazor spacing classes: a margin after the icon and a small
                // negative bottom margin that lines it up with the heading text.
                text.AddComponentParameter(7, "Class", "me-3 mb-n1");
                text.CloseComponent();
                // This whitespace separates the icon from the title text inside the same MudText.
                text.AddMarkupContent(8, "\r\n            ");
                text.AddContent(9, SharedConstantStrings.Titles.Delete);
            }));
            title.CloseComponent();
        }));

        builder.AddAttribute(10, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudText>(11);
            content.AddAttribute(12, "ChildContent", (RenderFragment)(text => text.AddContent(13, ContentText)));
            content.CloseComponent();
        }));

        builder.AddAttribute(14, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(15);
            actions.AddComponentParameter(16, "StartIcon", CancelIconSvg);
            actions.AddComponentParameter(17, "Variant", Variant.Filled);
            actions.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actions.AddAttribute(19, "ChildContent", (RenderFragment)(label => label.AddContent(20, SharedConstantStrings.Buttons.Cancel)));
            actions.CloseComponent();

            actions.AddMarkupContent(21, "\r\n        ");

            actions.OpenComponent<MudButton>(22);
            actions.AddComponentParameter(23, "StartIcon", CheckIconSvg);
            // The error colour marks this as the destructive choice, unlike the success-coloured
            // confirm button of the plain confirmation dialog.
            actions.AddComponentParameter(24, "Color", Color.Error);
            actions.AddComponentParameter(25, "Variant", Variant.Filled);
            actions.AddComponentParameter(26, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
            actions.AddAttribute(27, "ChildContent", (RenderFragment)(label => label.AddContent(28, SharedConstantStrings.Buttons.Delete)));
            actions.CloseComponent();
        }));

        builder.CloseComponent();
    }

    #endregion


    #region Methods
    public void Submit()
    {
        DialogInstance.Close(DialogResult.Ok(true));
    }
    public void Cancel()
    {
        DialogInstance.Cancel();
    }

    #endregion

}
