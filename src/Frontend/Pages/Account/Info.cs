/*
 * Shows the signed-in user's details: a greeting with the display name, the identity name, a
 * sortable table of the remaining claims, and two lists for role claims and claims typed
 * "invalid_role". OnInitialized reads the principal from the injected user-info provider once and
 * fills the three lists. BuildRenderTree then draws a MudBlazor grid from them in code, adding
 * each component, parameter and child fragment by hand instead of through markup. While the
 * loading flag is set, the tree holds only the title and a spinner.
 */
using AdIntegration.Backend.Validation;
using AdIntegration.Frontend.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor.Utilities;
using MudBlazor;
using Microsoft.Extensions.Localization;
using System.Security.Claims;
using AdIntegration.Backend.Security;

namespace AdIntegration.Frontend.Pages.Account;

/// <summary>
/// Both routes lead to the same page, and Authorize keeps anonymous users out of it.
/// </summary>
[Authorize]
[Route("/home/info")]
[Route("/account/info")]
public class Info : ComponentBase
{
    /// <summary>
    /// Starts true; BuildRenderTree shows the spinner while it stays true, and OnInitialized clears
    /// it.
    /// </summary>
    private bool _loading = true;
    [Inject]
    private IStringLocalizer<Info> Localizer { get; set; } = null!;
    [Inject]
    private IFrontendUserInfoProvider UserInfoProvider { get; set; } = null!;

    /// <summary>
    /// _username comes from GetDisplayName while _forwardUserName is the identity's own Name, so
    /// the header can show two different values.
    /// </summary>
    private string _username = "";
    private string _forwardUserName = "";

    /// <summary>
    /// Start empty so a render never meets a null list, then are replaced by OnInitialized.
    /// </summary>
    private List<Claim> _generalClaims = new();
    private List<Claim> _roleClaims = new();
    private List<Claim> _invalidRoleClaims = new();

    /// <summary>
    /// Splits the claims once, when the page is initialized, into three lists: general claims, role
    /// claims, and claims typed "invalid_role". Role and name claims are left out of the general
    /// table because the role lists and the header already show them. The loading flag is cleared
    /// only after all three lists are ready.
    /// </summary>
    protected override void OnInitialized()
    {
        var principal = UserInfoProvider.Principal;
        _username = UserInfoProvider.GetDisplayName();
        _forwardUserName = principal.Identity?.Name ?? "<none>";

        // Example: claims Name=u1, Role=Admins, Role=Users, invalid_role=Guests and
        // department=Sales give one general claim (department), two role claims and one invalid
        // role; the name claim lands in none of the lists.
        _generalClaims = principal.Claims.Where(x => x.Type != ClaimTypes.Role && x.Type != ClaimTypes.Name && x.Type != "invalid_role").ToList();
        _roleClaims = principal.Claims.Where(x => x.Type == ClaimTypes.Role).ToList();
        _invalidRoleClaims = principal.Claims.Where(x => x.Type == "invalid_role").ToList();
        _loading = false;
        
        base.OnInitialized();
    }

    /// <summary>
    /// Each sequence number is a fixed literal that rises in source order, which Blazor's diffing
    /// relies on to match frames between renders. New frames need their own constant numbers, and
    /// numbers already in use must not be reordered.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Component parameters are set by name as strings, so a misspelt name fails only when the
        // page renders.
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.h5);
        builder.AddComponentParameter(2, "GutterBottom", true);
        // The title comes before the loading check, so it appears in both states.
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(title => title.AddContent(4, Localizer["User Information"].Value)));
        builder.CloseComponent();

        // While loading, the spinner is the only thing after the title and rendering stops here.
        if (_loading)
        {
            builder.OpenComponent<MudProgressCircular>(5);
            builder.AddComponentParameter(6, "Indeterminate", true);
            builder.AddComponentParameter(7, "Size", Size.Large);
            builder.CloseComponent();
            return;
        }

        // The grid holds three items: a full-width card with the greeting and the claims table,
        // then detected and invalid roles, which sit side by side from the md breakpoint and stack
        // on smaller widths.
        builder.OpenComponent<MudGrid>(8);
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(10);
            grid.AddComponentParameter(11, "xs", 12);
            grid.AddAttribute(12, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudCard>(13);
                item.AddAttribute(14, "ChildContent", (RenderFragment)(card =>
                {
                    // The header stacks the greeting, a caption and the identity name in the
                    // success colour inside one div.
                    card.OpenComponent<MudCardHeader>(15);
                    card.AddAttribute(16, "ChildContent", (RenderFragment)(header =>
                    {
                        header.OpenElement(17, "div");

                        header.OpenComponent<MudText>(18);
                        header.AddComponentParameter(19, "Typo", Typo.h6);
                        header.AddComponentParameter(20, "Inline", false);
                        // The localizer places _username into the "{0}" slot of the localized
                        // greeting.
                        header.AddAttribute(21, "ChildContent", (RenderFragment)(text => text.AddContent(22, Localizer["Hello: {0}", _username].Value)));
                        header.CloseComponent();

                        header.OpenComponent<MudText>(23);
                        header.AddComponentParameter(24, "Typo", Typo.body1);
                        header.AddAttribute(25, "ChildContent", (RenderFragment)(text => text.AddContent(26, Localizer["Forwarded user name"].Value)));
                        header.CloseComponent();

                        header.OpenComponent<MudText>(27);
                        header.AddComponentParameter(28, "Typo", Typo.body1);
                        header.AddComponentParameter(29, "Color", Color.Success);
                        header.AddAttribute(30, "ChildContent", (RenderFragment)(text => text.AddContent(31, _forwardUserName)));
                        header.CloseComponent();

                        header.CloseElement();
                    }));
                    card.CloseComponent();

                    card.OpenComponent<MudCardContent>(32);
                    card.AddAttribute(33, "ChildContent", (RenderFragment)(content =>
                    {
                        // Rows come only from _generalClaims, so role, name and invalid-role
                        // claims never appear in this table.
                        content.OpenComponent<MudTable<Claim>>(34);
                        content.AddComponentParameter(35, "Items", _generalClaims);
                        content.AddAttribute(36, "HeaderContent", (RenderFragment)(tableHeader =>
                        {
                            // Each header cell wraps a sort label whose SortBy selects the claim
                            // type or the claim value, so the table can sort by either column.
                            tableHeader.OpenComponent<MudTd>(37);
                            tableHeader.AddAttribute(38, "ChildContent", (RenderFragment)(cell =>
                            {
                                cell.OpenComponent<MudTableSortLabel<Claim>>(39);
                                cell.AddComponentParameter(40, "SortBy", new Func<Claim, object>(x => x.Type));
                                cell.AddAttribute(41, "ChildContent", (RenderFragment)(label => label.AddContent(42, Localizer["Type"].Value)));
                                cell.CloseComponent();
                            }));
                            tableHeader.CloseComponent();

                            tableHeader.OpenComponent<MudTd>(43);
                            tableHeader.AddAttribute(44, "ChildContent", (RenderFragment)(cell =>
                            {
                                cell.OpenComponent<MudTableSortLabel<Claim>>(45);
                                cell.AddComponentParameter(46, "SortBy", new Func<Claim, object>(x => x.Value));
                                cell.AddAttribute(47, "ChildContent", (RenderFragment)(label => label.AddContent(48, Localizer["Value"].Value)));
                                cell.CloseComponent();
                            }));
                            tableHeader.CloseComponent();
                        }));
                        // The outer lambda takes one claim and returns the fragment that writes
                        // its two cells; DataLabel gives each cell its column caption.
                        content.AddAttribute(49, "RowTemplate", (RenderFragment<Claim>)(claim => row =>
                        {
                            row.OpenComponent<MudTd>(50);
                            row.AddComponentParameter(51, "DataLabel", Localizer["Type"].Value);
                            row.AddAttribute(52, "ChildContent", (RenderFragment)(cell => cell.AddContent(53, claim.Type)));
                            row.CloseComponent();

                            row.OpenComponent<MudTd>(54);
                            row.AddComponentParameter(55, "DataLabel", Localizer["Value"].Value);
                            row.AddAttribute(56, "ChildContent", (RenderFragment)(cell => cell.AddContent(57, claim.Value)));
                            row.CloseComponent();
                        }));
                        content.CloseComponent();
                    }));
                    card.CloseComponent();
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(58);
            grid.AddComponentParameter(59, "xs", 12);
            grid.AddComponentParameter(60, "md", 6);
            grid.AddAttribute(61, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudCard>(62);
                item.AddAttribute(63, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<MudCardHeader>(64);
                    card.AddAttribute(65, "ChildContent", (RenderFragment)(header =>
                    {
                        header.OpenComponent<MudText>(66);
                        header.AddComponentParameter(67, "Typo", Typo.h6);
                        header.AddAttribute(68, "ChildContent", (RenderFragment)(text => text.AddContent(69, Localizer["Detected Roles"].Value)));
                        header.CloseComponent();
                    }));
                    card.CloseComponent();

                    card.OpenComponent<MudCardContent>(70);
                    card.AddAttribute(71, "ChildContent", (RenderFragment)(content =>
                    {
                        // One flat square card per role claim, showing only the value; with no
                        // roles the content area stays empty.
                        foreach (var role in _roleClaims)
                        {
                            content.OpenComponent<MudCard>(72);
                            content.AddComponentParameter(73, "Square", true);
                            content.AddComponentParameter(74, "Class", "pa-2 ma-0 mb-1");
                            content.AddComponentParameter(75, "Elevation", 0);
                            content.AddAttribute(76, "ChildContent", (RenderFragment)(roleCard => roleCard.AddContent(77, role.Value)));
                            content.CloseComponent();
                        }
                    }));
                    card.CloseComponent();
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(78);
            grid.AddComponentParameter(79, "xs", 12);
            grid.AddComponentParameter(80, "md", 6);
            grid.AddAttribute(81, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudCard>(82);
                item.AddAttribute(83, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<MudCardHeader>(84);
                    card.AddAttribute(85, "ChildContent", (RenderFragment)(header =>
                    {
                        header.OpenComponent<MudText>(86);
                        header.AddComponentParameter(87, "Typo", Typo.h6);
                        header.AddAttribute(88, "ChildContent", (RenderFragment)(text => text.AddContent(89, Localizer["Invalid Roles"].Value)));
                        header.CloseComponent();
                    }));
                    card.CloseComponent();

                    card.OpenComponent<MudCardContent>(90);
                    card.AddAttribute(91, "ChildContent", (RenderFragment)(content =>
                    {
                        // The alert is drawn before the loop, so it is shown even when there are
                        // no invalid roles.
                        content.OpenComponent<MudAlert>(92);
                        content.AddComponentParameter(93, "Severity", Severity.Info);
                        content.AddAttribute(94, "ChildContent", (RenderFragment)(alert => alert.AddContent(95, Localizer["Invalid Roles are roles, that are excluded cause of provider configuration"].Value)));
                        content.CloseComponent();

                        // Same square-card layout as the detected roles list.
                        foreach (var role in _invalidRoleClaims)
                        {
                            content.OpenComponent<MudCard>(96);
                            content.AddComponentParameter(97, "Square", true);
                            content.AddComponentParameter(98, "Class", "pa-2 ma-0 mb-1");
                            content.AddComponentParameter(99, "Elevation", 0);
                            content.AddAttribute(100, "ChildContent", (RenderFragment)(roleCard => roleCard.AddContent(101, role.Value)));
                            content.CloseComponent();
                        }
                    }));
                    card.CloseComponent();
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        // Closes the MudGrid; each Open call above is paired with a Close at the same nesting
        // level inside its own fragment.
        builder.CloseComponent();
    }

    [Inject]
    private DialogServiceHelper DialogServiceHelper { get; set; } = null!;

    [Inject]
    private NavigationManager Navigator { get; set; } = null!;

    [Inject]
    private IValidationService Validator { get; set; } = null!;

    [Inject]
    private IDialogService DialogService { get; set; } = null!;

    [Inject]
    private ISnackbar Snackbar { get; set; } = null!;
}
