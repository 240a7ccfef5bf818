/*
 * Shows a language menu that switches the culture through a server endpoint and a full page
 * reload. On initialisation the component copies the supported cultures from the
 * request-localization options and takes the current culture as the selected one. Rendering then
 * draws a tooltip-wrapped menu of those cultures, with the current one highlighted and not
 * clickable. Picking another culture forces navigation to a change_language address that carries
 * the culture name and the current page path.
 */
using AdIntegration.Frontend.Services;
using AdIntegration.Backend.Validation;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using MudBlazor;
using System.Globalization;


namespace AdIntegration.Frontend.Components.Localization;

[Authorize]
public class LanguageSelector : ComponentBase
{

    private const string TranslateIconSvg = Icons.Material.Outlined.Translate;

    #region URIs & Final, Injected Variables

    [Inject]
    private IOptions<RequestLocalizationOptions> LocalizationOptions { get; set; }

    [Inject]
    private IHttpContextAccessor HttpContextAccessor { get; set; }

    private IStringLocalizer<LanguageSelector> Localizer { get; set; }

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

    public CultureInfo CurrentLanguage { get; set; } = CultureInfo.GetCultureInfo("en-US");

    public List<CultureInfo> SupportedLanguages { get; set; } = new();

    #endregion


    #region Overrides

    protected override Task OnInitializedAsync()
    {
        // This is null when the options set no supported cultures, and the render checks for that
        // case.
        SupportedLanguages = LocalizationOptions.Value.SupportedCultures?.ToList();

        CurrentLanguage = CultureInfo.CurrentCulture;

        return Task.CompletedTask;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With no list or only a single culture there is nothing to choose, so the component
        // renders nothing at all.
        if (SupportedLanguages == null || SupportedLanguages.Count <= 1)
        {
            return;
        }

        builder.OpenComponent<MudTooltip>(0);
        builder.AddComponentParameter(1, "Text", CurrentLanguage?.DisplayName ?? "");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(tooltipContent =>
        {
            tooltipContent.OpenComponent<MudMenu>(3);
            tooltipContent.AddComponentParameter(4, "AnchorOrigin", Origin.BottomRight);
            tooltipContent.AddComponentParameter(5, "TransformOrigin", Origin.TopRight);
            tooltipContent.AddComponentParameter(6, "Class", "mx-1");
            tooltipContent.AddComponentParameter(7, "Icon", TranslateIconSvg);
            tooltipContent.AddComponentParameter(8, "Color", Color.Default);
            tooltipContent.AddComponentParameter(9, "Dense", true);
            tooltipContent.AddAttribute(10, "ChildContent", (RenderFragment)(menuContent =>
            {
                if (SupportedLanguages == null)
                {
                    return;
                }

                foreach (var language in SupportedLanguages)
                {
                    // CultureInfo equality compares the cultures themselves, so the current
                    // language matches its list entry; if the current culture is not in the list,
                    // no item is highlighted. The two branches use distinct sequence numbers, so a
                    // highlighted item and a clickable item are never diffed as the same frame.
                    if (language.Equals(CurrentLanguage))
                    {
                        menuContent.OpenComponent<MudMenuItem>(11);
                        menuContent.AddComponentParameter(12, "Style", "background:var(--mud-palette-primary); color:white");
                        menuContent.AddAttribute(13, "ChildContent", (RenderFragment)(item => item.AddContent(14, language.DisplayName)));
                        menuContent.CloseComponent();
                    }
                    else
                    {
                        menuContent.OpenComponent<MudMenuItem>(15);
                        // foreach gives each iteration its own variable, so every captured lambda
                        // passes its own culture.
                        menuContent.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeLanguageAsync(language)));
                        menuContent.AddAttribute(17, "ChildContent", (RenderFragment)(item => item.AddContent(18, language.DisplayName)));
                        menuContent.CloseComponent();
                    }
                }
            }));
            tooltipContent.CloseComponent();
        }));
        builder.CloseComponent();
    }

    #endregion

    #region Methods

    private async Task ChangeLanguageAsync(CultureInfo newLanguage)
    {
        CurrentLanguage = newLanguage;

        var uri = Path.Combine(Navigator.BaseUri, "change_language");
        UriBuilder builder = new UriBuilder(uri);
        // BaseUri ends with a slash, so slicing the current URI from BaseUri.Length - 1 keeps that
        // slash. For example, with a 20-character BaseUri the slice starts at index 19, and a page
        // at users?id=5 gives the redirect value /users?id=5. QueryString encodes both values.
        builder.Query = QueryString.Create(
            "langCode",
            newLanguage.Name
        )
        .Add(
            "redirectUrl",
            Navigator.Uri[(Navigator.BaseUri.Length - 1)..]
        ).ToString();

        // Yielding ends the handler's synchronous part, so Blazor renders once with the new
        // CurrentLanguage before navigation starts.
        await Task.Yield();

        // forceLoad sends a real request to the server-side change_language endpoint instead of
        // using client-side routing.
        Navigator.NavigateTo(builder.ToString(), true);
    }

    #endregion

}
