/*
 * Base for dialog components, adding a Mode parameter that defaults to Edit.
 */
using Microsoft.AspNetCore.Components;

namespace AdIntegration.Frontend.Common.Dialog;
public class EditDialogBase : ComponentBase
{
   [Parameter]
   public EditDialogMode Mode { get; set; } = EditDialogMode.Edit;
}
