/*
 * The modes an edit dialog opens in: adding, editing or viewing.
 */
namespace AdIntegration.Frontend.Common.Dialog;

public enum EditDialogMode
{
    Add,
    Edit,
    View
}
