/*
 * Renders a yes/no confirmation dialog that is opened through MudBlazor's dialog service. The
 * caller passes ContentText as a parameter, and the component draws it as the dialog body. Two
 * buttons report the user's choice back through the cascaded dialog instance. Confirm closes the
 * dialog with an Ok result carrying true, and Cancel closes it as canceled, so the code awaiting
 * the dialog's result can tell the two apart.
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
public class ConfirmationDialog : ComponentBase
{

    private const string CancelIconSvg = Icons.Material.Filled.Cancel;
    private const string CheckIconSvg = Icons.Material.Filled.Check;

    #region URIs & Final, Injected Variables

    /// <summary>
    /// The dialog provider supplies this only when the component is shown as a dialog; rendered
    /// anywhere else it stays null, and both button handlers would throw.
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
    /// The render tree is built by hand, so each sequence number must stay constant and unique
    /// within this method for Blazor's diff to match frames between renders; add new frames with
    /// new numbers rather than renumbering existing ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);

        builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudText>(2);
            content.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(4, ContentText)));
            content.CloseComponent();
        }));

        builder.AddAttribute(5, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(6);
            actions.AddComponentParameter(7, "StartIcon", CancelIconSvg);
            actions.AddComponentParameter(8, "Variant", Variant.Filled);
            actions.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actions.AddAttribute(10, "ChildContent", (RenderFragment)(label => label.AddContent(11, SharedConstantStrings.Buttons.Cancel)));
            actions.CloseComponent();

            // This whitespace between the two buttons is what markup would emit, and it gives them
            // their inline gap.
            actions.AddMarkupContent(12, "\r\n        ");

            actions.OpenComponent<MudButton>(13);
            actions.AddComponentParameter(14, "StartIcon", CheckIconSvg);
            actions.AddComponentParameter(15, "Color", Color.Success);
            actions.AddComponentParameter(16, "Variant", Variant.Filled);
            actions.AddComponentParameter(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
            actions.AddAttribute(18, "ChildContent", (RenderFragment)(label => label.AddContent(19, SharedConstantStrings.Buttons.Confirm)));
            actions.CloseComponent();
        }));

        builder.CloseComponent();
    }

    #endregion


    #region Methods
    /// <summary>
    /// Ok(true) lets the caller check the result's data for true, not only that the dialog was not
    /// canceled.
    /// </summary>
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
