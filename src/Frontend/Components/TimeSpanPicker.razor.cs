/*
 * Edits a TimeSpan as hh:mm:ss text in a masked MudBlazor text field and binds it two-way with the
 * parent through Value and ValueChanged. An incoming Value is formatted into both the field text
 * and the helper text. Typed text is debounced and parsed exactly, and only a successful parse
 * updates Value and notifies the parent. Invalid text therefore leaves the last valid value in
 * place and shown below the field.
 */
using AdIntegration.Frontend.Services;
using AdIntegration.Backend.Validation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Authorization;
using MudBlazor;
using System.Linq.Expressions;


namespace AdIntegration.Frontend.Components;

[Authorize]
public class TimeSpanPicker : ComponentBase
{

    #region URIs & Final, Injected Variables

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


    [Parameter, EditorRequired]
    public TimeSpan Value { get; set; }

    [Parameter]
    public EventCallback<TimeSpan> ValueChanged { get; set; }

    [Parameter]
    public string? Label { get; set; }

    [Parameter]
    public Expression<Func<TimeSpan>> For { get; set; }

    private string _timeSpanString = "00:00:30";
    private string _helperText = "00:00:30";

    /// <summary>
    /// Each mask letter allows only its class at that position: '2' takes 0-2, '3' takes 0-3, '5'
    /// takes 0-5, '9' takes 0-9. Hours 24 to 29 pass the mask but not the parse, so they are ignored.
    /// </summary>
    private PatternMask _timeSpanMask = new PatternMask("29:59:59")
    {
        MaskChars = new[]
        {
            new MaskChar('2', "[0-2]"),
            new MaskChar('3', "[0-3]"),
            new MaskChar('5', "[0-5]"),
            new MaskChar('9', "[0-9]")
        }
    };

    #endregion


    #region Overrides

    protected override void OnParametersSet()
    {
        // The hh format takes only the hours component, so days are dropped: a Value of one day
        // and two hours shows as 02:00:00. This runs on every parameter set and replaces any
        // unparsed text the user left in the field.
        _timeSpanString = _helperText = Value.ToString("hh\\:mm\\:ss");

        StateHasChanged();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Label", Label);
        builder.AddComponentParameter(2, "Mask", _timeSpanMask);
        builder.AddComponentParameter(3, "Placeholder", "hh:mm:ss");
        builder.AddComponentParameter(4, "HelperText", _helperText);
        // ValueChanged fires only after one second without typing, so partial input is not parsed
        // on every keystroke.
        builder.AddComponentParameter(5, "DebounceInterval", 1000d);
        builder.AddComponentParameter(6, "Value", _timeSpanString);
        builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, OnTimeSpanStringChangedAsync));
        builder.CloseComponent();
    }

    #endregion

    #region Methods

    private async Task OnTimeSpanStringChangedAsync(string value)
    {
        _timeSpanString = value;
        await ParseTimeSpanAsync();
    }

    private async Task ParseTimeSpanAsync()
    {
        // A null provider means the current culture is used. On failure only the raw text has
        // changed, so _helperText still shows the last valid value.
        if (TimeSpan.TryParseExact(_timeSpanString, @"hh\:mm\:ss", null, out TimeSpan parsedTimeSpan))
        {
            _timeSpanString = _helperText = parsedTimeSpan.ToString("hh\\:mm\\:ss");

            Value = parsedTimeSpan;
            await ValueChanged.InvokeAsync(Value);
        }
    }

    #endregion

}
