/*
 * Renders the admin-only page for authentication provider settings and converts between the
 * editable AuthProviderSettingsModel and the AuthOptions that AuthConfigManager loads and stores.
 * On initialization the latest stored options are fetched and mapped by ToModel into Settings, and
 * the page shows a spinner until _loading is cleared. Panel, grid and dialog handlers edit
 * Settings in place: Entra ID entries are added, edited through a cloned copy, or removed, each
 * through a dialog. SaveSettingsAsync validates Settings and either fills ValidationErrors for the
 * error card, or maps the model back with ToOptions and persists it. After a save, RequireReboot
 * drives the restart banner and a Reset button that reloads the configuration from
 * GetConfigurationAsync. The whole UI is built by hand in BuildRenderTree and its helper methods
 * rather than in markup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using AdIntegration.Backend.Authentication;
using AdIntegration.Backend.Authentication.Options;
using AdIntegration.Backend.Authentication.Options.Abstract;
using AdIntegration.Backend.Validation;
using AdIntegration.Frontend.Common;
using AdIntegration.Frontend.Common.Constants;
using AdIntegration.Frontend.Common.Dialog;
using AdIntegration.Frontend.Components.Dialogs;
using AdIntegration.Frontend.Pages.Config.ProviderConfig.Dialog;
using AdIntegration.Frontend.Pages.Config.ProviderConfig.Models;
using AdIntegration.Frontend.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace AdIntegration.Frontend.Pages.Config.ProviderConfig;

/// <summary>
/// Both attributes apply. The user must be authenticated and must also satisfy the IsAdmin policy
/// before the page at /config/provider is routed to.
/// </summary>
[Authorize]
[Authorize(GlobalConstants.Policies.IsAdmin)]
[Route("/config/provider")]
public class Provider : ComponentBase
{
    #region Model

    /// <summary>
    /// Working copy bound to every input on the page. The load methods replace it wholesale, and it
    /// only leaves the page when SaveSettingsAsync converts it with ToOptions.
    /// </summary>
    private AuthProviderSettingsModel Settings { get; set; } = new();
    /// <summary>
    /// Pairs of (property label, message) filled by SaveSettingsAsync. A non-empty list makes
    /// BuildRenderTree show the error card. An empty label means the message is shown alone.
    /// </summary>
    private List<(string, string)> ValidationErrors { get; set; } = new();

    #endregion

    #region Null Check

    [Inject] private AuthConfigManager AuthConfigManager { get; set; } = null!;
    [Inject] protected IStringLocalizer<Provider> Localizer { get; set; } = null!;
    [Inject] protected DialogServiceHelper DialogServiceHelper { get; set; } = null!;
    [Inject] protected NavigationManager Navigator { get; set; } = null!;
    [Inject] protected FluentValidation.IValidator<AuthProviderSettingsModel> AuthProviderValidator { get; set; } = null!;
    [Inject] protected IValidationService Validator { get; set; } = null!;
    [Inject] protected IDialogService DialogService { get; set; } = null!;
    [Inject] protected ISnackbar Snackbar { get; set; } = null!;

    #endregion

    #region Fields

    /// <summary>
    /// Starts true so that the first render shows only the spinner until OnInitializedAsync has
    /// loaded the settings.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Mirrors AuthConfigManager.RequireReboot after a load or save. While true, the restart
    /// warning and the toolbar Reset button are rendered.
    /// </summary>
    private bool _requireRestart = false;

    #endregion

    #region Icons

    /// <summary>
    /// Icon values handed to MudBlazor components in the render methods below.
    /// </summary>
    private const string SaveIcon = Icons.Material.Filled.Save;
    private const string ResetIcon = Icons.Material.Filled.RestartAlt;
    private const string LocalhostIcon = Icons.Material.Filled.Security;
    private const string WindowsIcon = Icons.Custom.Brands.MicrosoftWindows;
    private const string EntraIdIcon = Icons.Custom.Brands.MicrosoftAzure;
    private const string AddIcon = Icons.Material.Filled.Add;
    private const string EditIcon = Icons.Material.Filled.Edit;
    private const string DeleteIcon = Icons.Material.Filled.Delete;

    #endregion


    #region Model to Options

    /// <summary>
    /// Builds the AuthOptions to persist from the page model. It produces one Windows provider
    /// entry, the localhost flag, and one OpenID provider per Entra ID entry, keeping the list
    /// order.
    /// </summary>
    private static AuthOptions ToOptions(AuthProviderSettingsModel settings)
    {
        // The Windows provider always gets the fixed internal name "Windows". Only the display
        // name, description, active flag, claims and roles come from the model.
        var windows = new WindowsAuthProviderOptions
        {
            Metadata =
            {
                Name = "Windows",
                DisplayName = settings.Windows.DisplayName,
                Description = settings.Windows.Description,
                Active = settings.Windows.Active
            },
            ClaimOptions = new()
            {
                RoleClaim = settings.Windows.ClaimSettings.RoleClaim,
                UsernameClaim = settings.Windows.ClaimSettings.UserClaim
            },
            RoleOptions = new()
            {
                AdminRoleMode = settings.Windows.RoleSettings.AdminMode,
                AdminRoles = settings.Windows.RoleSettings.AdminRoles,
                UserRoleMode = settings.Windows.RoleSettings.UserMode,
                UserRoles = settings.Windows.RoleSettings.UserRoles
            }
        };

        var entraIdProviders = new List<OpenIdProviderOptions>();

        foreach (var provider in settings.EntraIdProviders)
        {
            // Each entry is tagged as the EntraId well-known provider, so ToModel reads every
            // stored OpenID provider back as an Entra ID entry.
            var openIdOptions = new OpenIdProviderOptions()
            {
                WellKnownProvider = WellKnownProvider.EntraId,
                Metadata =
                {
                    Active = provider.Active,
                    Name = provider.Name,
                    DisplayName = provider.DisplayName,
                    Description = provider.Description
                },
                RoleOptions = new()
                {
                    AdminRoles = provider.RoleSettings.AdminRoles,
                    UserRoles = provider.RoleSettings.UserRoles,
                    AdminRoleMode = provider.RoleSettings.AdminMode,
                    UserRoleMode = provider.RoleSettings.UserMode,
                },
                ClaimOptions = new()
                {
                    RoleClaim = provider.ClaimSettings.RoleClaim,
                    UsernameClaim = provider.ClaimSettings.UserClaim
                }
            };

            var instance = provider.Instance;
            var tenantId = provider.TenantId;
            var clientId = provider.ClientId;
            var clientSecret = provider.ClientSecret;

            // The authority is the instance followed directly by the tenant and "/v2.0", so the
            // instance needs a trailing slash. For example, instance "a/b/" and tenant "t" give
            // "a/b/t/v2.0". ToModel splits this string to recover both parts.
            var authority = $"{instance}{tenantId}/v2.0";
            // Scopes and response type are fixed here and cannot be edited on the page. Only the
            // authority, client id and client secret come from the entry.
            openIdOptions.Options = new OpenIdConnectOptions
            {
                Authority = authority,
                ClientId = clientId,
                ClientSecret = clientSecret,
                Scopes = ["openid", "profile", "offline_access", "user.read"],
                ResponseType = "code"
            };

            entraIdProviders.Add(openIdOptions);
        }

        // LocalhostIsAdmin is stored from the Active switch in the localhost panel.
        return new AuthOptions()
        {
            WindowsAuthentiction = windows,
            LocalhostIsAdmin = settings.Localhost.Active,
            OpenIdProviders = entraIdProviders,
        };
    }
    #endregion 

    #region Options to Model
    /// <summary>
    /// Inverse of ToOptions. It maps the Windows options, the localhost flag and every OpenID
    /// provider into the editable model, recovering instance and tenant id from each authority
    /// string.
    /// </summary>
    private static AuthProviderSettingsModel ToModel(AuthOptions options)
    {
        return new AuthProviderSettingsModel
        {
            Windows = new WindowsProviderSettingsModel()
            {
                Active = options.WindowsAuthentiction.Metadata.Active,
                DisplayName = options.WindowsAuthentiction.Metadata.DisplayName,
                Description = options.WindowsAuthentiction.Metadata.Description,
                ClaimSettings = new()
                {
                    RoleClaim = options.WindowsAuthentiction.ClaimOptions.RoleClaim,
                    UserClaim = options.WindowsAuthentiction.ClaimOptions.UsernameClaim
                },
                RoleSettings = new()
                {
                    AdminMode = options.WindowsAuthentiction.RoleOptions.AdminRoleMode,
                    AdminRoles = options.WindowsAuthentiction.RoleOptions.AdminRoles,
                    UserMode = options.WindowsAuthentiction.RoleOptions.UserRoleMode,
                    UserRoles = options.WindowsAuthentiction.RoleOptions.UserRoles
                }
            },
            Localhost = new LocalhostProviderSettingsModel
            {
                Active = options.LocalhostIsAdmin,
            },
            EntraIdProviders = options.OpenIdProviders.ConvertAll(x =>
            {
                var authority = x.Options.Authority;

                // Splitting on '/' reverses the composition done in ToOptions. "a/b/t/v2.0" splits
                // to [a, b, t, v2.0], so tenantId is the second-to-last segment "t". The instance
                // is the remaining segments "a/b" joined back with a trailing slash, giving
                // "a/b/". This relies on the authority ending with exactly one version segment
                // after the tenant.
                var splitted = authority.Split('/');
                var tenantId = splitted[^2];
                var instance = string.Join('/', splitted[..^2]) + "/";

                return new EntraIdProviderSettingsModel()
                {
                    Active = x.Metadata.Active,
                    Name = x.Metadata.Name,
                    DisplayName = x.Metadata.DisplayName,
                    Description = x.Metadata.Description,
                    ClientId = x.Options.ClientId,
                    ClientSecret = x.Options.ClientSecret,
                    TenantId = tenantId,
                    Instance = instance,
                    ClaimSettings = new()
                    {
                        RoleClaim = x.ClaimOptions.RoleClaim,
                        UserClaim = x.ClaimOptions.UsernameClaim
                    },
                    RoleSettings = new()
                    {
                        AdminMode = x.RoleOptions.AdminRoleMode,
                        UserMode = x.RoleOptions.UserRoleMode,
                        AdminRoles = x.RoleOptions.AdminRoles,
                        UserRoles = x.RoleOptions.UserRoles
                    }
                };
            })
        };
    }

    #endregion


    #region Load

    /// <summary>
    /// Loads the options returned by GetConfigurationAsync into Settings, replacing any edits made
    /// on the page. The toolbar Reset button is wired to this method.
    /// </summary>
    private async Task LoadAppliedSettingsAsync()
    {
        _loading = true;
        var options = await AuthConfigManager.GetConfigurationAsync();

        // When no configuration exists, the page starts from defaults with the localhost and
        // Windows providers switched on. In this path _requireRestart keeps its previous value and
        // no explicit StateHasChanged is called.
        if (options is null)
        {
            Settings = new AuthProviderSettingsModel()
            {
                Localhost = new LocalhostProviderSettingsModel
                {
                    Active = true,
                },
                Windows = new WindowsProviderSettingsModel()
                {
                    Active = true
                }
            };
            _loading = false;
            return;
        }

        // The restart flag is read only after ToModel has produced the model. The spinner is then
        // cleared and a render is requested so the panels appear.
        Settings = ToModel(options);
        _requireRestart = AuthConfigManager.RequireReboot;
        _loading = false;
        
        StateHasChanged();
    }
    
    /// <summary>
    /// Same flow as LoadAppliedSettingsAsync, but reads GetLatestConfigurationAsync.
    /// OnInitializedAsync calls it once when the page starts.
    /// </summary>
    private async Task LoadLatestSettingsAsync()
    {
        _loading = true;
        var options = await AuthConfigManager.GetLatestConfigurationAsync();

        if (options is null)
        {
            Settings = new AuthProviderSettingsModel()
            {
                Localhost = new LocalhostProviderSettingsModel
                {
                    Active = true,
                },
                Windows = new WindowsProviderSettingsModel()
                {
                    Active = true
                }
            };
            _loading = false;
            return;
        }

        Settings = ToModel(options);
        _requireRestart = AuthConfigManager.RequireReboot;
        _loading = false;
        
        StateHasChanged();
    }
    
    #endregion

    /// <summary>
    /// Settings must be loaded before the first non-loading render, so the load is awaited here.
    /// Until it completes, BuildRenderTree shows only the spinner.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadLatestSettingsAsync();
        await base.OnInitializedAsync();
    }

    #region EntraID Handling

    /// <summary>
    /// Opens the edit dialog in Add mode with a new empty model. An entry is appended only when the
    /// dialog is confirmed and its Data is an EntraIdProviderSettingsModel, so cancelling or any
    /// other result type changes nothing.
    /// </summary>
    private async Task CreateEntraIdProviderAsync()
    {
        var parameters = new DialogParameters<EditEntraIdProviderSettingsDialog>
        {
            { x => x.Model, new() },
            { x => x.Mode, EditDialogMode.Add },
        };

        var options = new DialogOptions()
        {
            FullWidth = true,
            CloseButton = true,
            BackdropClick = true,
            CloseOnEscapeKey = true,
            MaxWidth = MaxWidth.Medium,
        };
        // The dialog offers a close button, backdrop click and Escape. Each of these ends the
        // dialog as a cancelled result.
        var dialogInstance = DialogService.Show<EditEntraIdProviderSettingsDialog>(Localizer["Add Entra ID / AzureAD Provider"], parameters, options);

        var result = await dialogInstance.Result;

        if (result is { Canceled: false })
        {
            if (result.Data is EntraIdProviderSettingsModel dialogResult)
            {
                Settings.EntraIdProviders.Add(dialogResult);
            }
        }
        
        // The dialog result arrives after an await, so the re-render is routed through InvokeAsync
        // onto the component's dispatcher. The data grid then shows the new row and the panel
        // title count updates.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Builds a new model with fresh ClaimSettings and RoleSettings objects. This lets the edit
    /// dialog change scalar fields on those sub-objects without altering the entry still shown in
    /// the grid.
    /// </summary>
    private EntraIdProviderSettingsModel Clone(EntraIdProviderSettingsModel provider)
    {
        return new EntraIdProviderSettingsModel
        {
            Active = provider.Active,
            Instance = provider.Instance,
            TenantId = provider.TenantId,
            ClientId = provider.ClientId,
            ClientSecret = provider.ClientSecret,
            Description = provider.Description,
            DisplayName = provider.DisplayName,
            Name = provider.Name,
            ClaimSettings = new ClaimSettingsModel
            {
                RoleClaim = provider.ClaimSettings.RoleClaim,
                UserClaim = provider.ClaimSettings.UserClaim
            },
            RoleSettings = new RoleSettingsModel
            {
                AdminMode = provider.RoleSettings.AdminMode,
                AdminRoles = provider.RoleSettings.AdminRoles,
                UserMode = provider.RoleSettings.UserMode,
                UserRoles = provider.RoleSettings.UserRoles
            }
        };
    }

    /// <summary>
    /// Edits a copy and writes it back only on confirmation. Cancelling leaves the original entry
    /// untouched.
    /// </summary>
    private async Task EditEntraIdProviderAsync(EntraIdProviderSettingsModel provider)
    {
        var copy = Clone(provider);
        // The position is taken before the dialog opens, so the confirmed result replaces the
        // entry in the same slot rather than being appended.
        var existingIndex = Settings.EntraIdProviders.IndexOf(provider);
        var parameters = new DialogParameters<EditEntraIdProviderSettingsDialog>
        {
            { x => x.Model, copy },
            { x => x.Mode, EditDialogMode.Edit },
        };

        var options = new DialogOptions()
        {
            FullWidth = true,
            CloseButton = true,
            BackdropClick = true,
            CloseOnEscapeKey = true,
            MaxWidth = MaxWidth.Medium,
        };
        
        var dialogInstance = await DialogService.ShowAsync<EditEntraIdProviderSettingsDialog>(Localizer["Edit Entra ID / AzureAD Provider"], parameters, options);
        var result = await dialogInstance.Result;

        if(result is { Canceled: false })
        {
            if (result.Data is EntraIdProviderSettingsModel dialogResult)
            {
                Settings.EntraIdProviders[existingIndex] = dialogResult;
            }
        }
        
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Asks for confirmation through DeleteConfirmationDialog, with the provider name in the title.
    /// Only a non-cancelled result removes the entry from Settings and triggers a re-render.
    /// </summary>
    private async Task RemoveEntraIdProviderAsync(EntraIdProviderSettingsModel provider)
    {
        var dialogInstance = await DialogService.ShowAsync<DeleteConfirmationDialog>(Localizer["Remove Provider: '{0}'", provider.Name]);

        var result = await dialogInstance.Result;

        if (result is { Canceled: false })
        {
            // List.Remove deletes the first entry equal to the item passed in from the grid row.
            Settings.EntraIdProviders.Remove(provider);
            await InvokeAsync(StateHasChanged);
        }
    }

    #endregion


    #region Save

    /// <summary>
    /// Validates the whole Settings model with the injected FluentValidation validator. Failures
    /// are shown in the error card and stop the save. Success persists the options converted by
    /// ToOptions.
    /// </summary>
    private async Task SaveSettingsAsync()
    {
        // Cleared first so that a successful save removes the errors left by an earlier failed
        // attempt.
        ValidationErrors.Clear();

        var result = await AuthProviderValidator.ValidateAsync(Settings);

        if (!result.IsValid)
        {
            List<(string, string)> errors = [];
            // Sorting by property name keeps the errors for the same field or collection next to
            // each other in the card.
            foreach (var error in result.Errors.OrderBy(x => x.PropertyName))
            {
                var propertyName = error.PropertyName;
                // For errors raised on an element of the Entra Id Providers collection, the
                // placeholder values carry the element's index and the element itself. The label
                // is rewritten to name the row, so index 1 with Name "corp" gives "Entry Id
                // Provider[1] (corp)". An error lacking any one of these values keeps its plain
                // property name.
                if (error.FormattedMessagePlaceholderValues.TryGetValue("CollectionIndex", out var index) &&
                    error.FormattedMessagePlaceholderValues.TryGetValue("PropertyName", out var collection) &&
                    collection.Equals("Entra Id Providers") &&
                    error.FormattedMessagePlaceholderValues.TryGetValue("PropertyValue", out var obj) &&
                    obj is EntraIdProviderSettingsModel provider)
                {
                    propertyName = $"Entry Id Provider[{index}] ({provider.Name})";
                }
                
                errors.Add((propertyName, error.ErrorMessage));
            }
            // Assigning the new list makes the error card render on the requested update. The
            // method then returns without persisting anything.
            ValidationErrors = errors;
            await InvokeAsync(StateHasChanged);
            return;
        }
        
        // Stores the converted options through PersistConfigurationAfterRestartAsync, then reads
        // RequireReboot. That flag drives the restart banner and the Reset button on the next
        // render.
        await AuthConfigManager.PersistConfigurationAfterRestartAsync(ToOptions(Settings));
        _requireRestart = AuthConfigManager.RequireReboot;
        await InvokeAsync(StateHasChanged);
        
        // The success message is shown only on this path, after persistence has completed.
        Snackbar.Add(Localizer["Settings saved!"], Severity.Success);
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Turns a comma-separated string into trimmed role names, so " a, b " gives ["a", "b"]. A null
    /// string gives an empty array, while an empty string yields one empty element.
    /// </summary>
    private static string[] GetRoles(string rolesString) => rolesString?.Split(',')?.Select(r => r.Trim())?.ToArray() ?? [];
    
    /// <summary>
    /// Returns the localized explanation shown under each role mode select. Any value outside the
    /// four listed modes yields an empty string.
    /// </summary>
    private string GetRoleModeHelpText(RoleMode mode) =>
        mode switch
        {
            RoleMode.AllowAll => Localizer["Forward is allowed for all user. Defined roles will be ignored"]!,
            RoleMode.Allow => Localizer["Forward is only allowed for user with defined roles"]!,
            RoleMode.Deny => Localizer["Forward is allowed for all user, except defined roles"]!,
            RoleMode.DenyAll => Localizer["Forward is not allowed. Defined roles are ignored!"]!,
            _ => ""
        };
    #endregion

    #region Rendering

    /// <summary>
    /// Sequence numbers are fixed literals for each call site, which Blazor's diffing uses to match
    /// frames across renders. The conditional blocks below each use their own numbers, so showing
    /// or hiding one does not shift the others.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, Localizer["Provider - Settings"].Value)));
        builder.CloseComponent();

        builder.OpenComponent<MudToolBar>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)RenderToolbar);
        builder.CloseComponent();

        // While loading, only the title, toolbar and spinner are emitted. The early return keeps
        // the panels from rendering against a model that has not been loaded yet.
        if (_loading)
        {
            builder.OpenElement(4, "center");
            builder.OpenComponent<MudProgressCircular>(5);
            builder.AddComponentParameter(6, "Size", Size.Large);
            builder.AddComponentParameter(7, "Indeterminate", true);
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        if (_requireRestart)
        {
            builder.OpenComponent<MudAlert>(8);
            builder.AddComponentParameter(9, "Severity", Severity.Warning);
            builder.AddComponentParameter(10, "Dense", true);
            builder.AddAttribute(11, "ChildContent", (RenderFragment)(content => content.AddContent(0, Localizer["Your settings have been successfully updated. Please restart the app to apply the changes."].Value)));
            builder.CloseComponent();
        }

        if (ValidationErrors.Count > 0)
        {
            builder.OpenComponent<MudCard>(12);
            builder.AddComponentParameter(13, "Class", "mb-8");
            builder.AddAttribute(14, "ChildContent", (RenderFragment)RenderValidationErrors);
            builder.CloseComponent();
        }

        builder.OpenComponent<MudExpansionPanels>(15);
        builder.AddAttribute(16, "ChildContent", (RenderFragment)RenderPanels);
        builder.CloseComponent();
    }

    /// <summary>
    /// The Save button is always shown. The Reset button, wrapped in a tooltip, appears only while
    /// _requireRestart is true and calls LoadAppliedSettingsAsync.
    /// </summary>
    private void RenderToolbar(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButtonGroup>(0);
        builder.AddComponentParameter(1, "OverrideStyles", false);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(group =>
        {
            group.OpenComponent<MudButton>(0);
            group.AddComponentParameter(1, "Variant", Variant.Filled);
            group.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveSettingsAsync));
            group.AddComponentParameter(3, "StartIcon", SaveIcon);
            group.AddAttribute(4, "ChildContent", (RenderFragment)(content => content.AddContent(0, SharedConstantStrings.Buttons.Save)));
            group.CloseComponent();

            if (_requireRestart)
            {
                group.OpenComponent<MudTooltip>(5);
                group.AddComponentParameter(6, "Text", Localizer["Reset to current settings!"].Value);
                group.AddAttribute(7, "ChildContent", (RenderFragment)(tooltip =>
                {
                    tooltip.OpenComponent<MudButton>(0);
                    tooltip.AddComponentParameter(1, "Variant", Variant.Outlined);
                    tooltip.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAppliedSettingsAsync));
                    tooltip.AddComponentParameter(3, "StartIcon", ResetIcon);
                    tooltip.AddAttribute(4, "ChildContent", (RenderFragment)(content => content.AddContent(0, Localizer["Reset"].Value)));
                    tooltip.CloseComponent();
                }));
                group.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders a header followed by one error-coloured text line per ValidationErrors entry.
    /// </summary>
    private void RenderValidationErrors(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudCardHeader>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(header =>
        {
            header.OpenComponent<MudText>(0);
            header.AddComponentParameter(1, "Typo", Typo.h6);
            header.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, SharedConstantStrings.Validation.ValidationCardHeader)));
            header.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudCardContent>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
        {
            foreach (var error in ValidationErrors)
            {
                content.OpenComponent<MudText>(0);
                content.AddComponentParameter(1, "Inline", false);
                content.AddComponentParameter(2, "Typo", Typo.body2);
                content.AddComponentParameter(3, "Color", Color.Error);
                // With no label, the raw message is shown. Otherwise both label and message go
                // through the localizer, which returns the key text itself when no translation
                // exists. The two branches use different sequence numbers (4 and 5) for their
                // ChildContent.
                if (string.IsNullOrWhiteSpace(error.Item1))
                {
                    content.AddAttribute(4, "ChildContent", (RenderFragment)(text => text.AddContent(0, error.Item2)));
                }
                else
                {
                    content.AddAttribute(5, "ChildContent", (RenderFragment)(text =>
                    {
                        text.AddContent(0, Localizer[error.Item1].Value);
                        text.AddContent(1, ": ");
                        text.AddContent(2, Localizer[error.Item2].Value);
                    }));
                }
                content.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds three expansion panels: localhost, Windows and Entra ID. Only the Entra ID title gets
    /// the provider count as a suffix.
    /// </summary>
    private void RenderPanels(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudExpansionPanel>(0);
        builder.AddAttribute(1, "TitleContent", (RenderFragment)(title => RenderPanelTitle(title, "d-flex align-center", LocalhostIcon, Color.Warning, Localizer["Localhost Provider Settings"].Value)));
        // The localhost panel contains a single switch that writes straight to
        // Settings.Localhost.Active.
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content => RenderSwitch(content, Localizer["Active"].Value, Settings.Localhost.Active, value => Settings.Localhost.Active = value)));
        builder.CloseComponent();

        builder.OpenComponent<MudExpansionPanel>(3);
        builder.AddAttribute(4, "TitleContent", (RenderFragment)(title => RenderPanelTitle(title, "d-flex", WindowsIcon, Color.Info, Localizer["Windows Authentication Settings"].Value)));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)RenderWindowsSettings);
        builder.CloseComponent();

        builder.OpenComponent<MudExpansionPanel>(6);
        builder.AddAttribute(7, "TitleContent", (RenderFragment)(title => RenderPanelTitle(title, "d-flex align-center", EntraIdIcon, Color.Info, Localizer["EntraID / AzureAD Authentication Settings"].Value, RenderProviderCount)));
        builder.AddAttribute(8, "ChildContent", (RenderFragment)RenderEntraIdProviders);
        builder.CloseComponent();
    }

    /// <summary>
    /// Shared layout for panel headers. It places an icon with a right margin, then the title text,
    /// then the optional suffix fragment, all inside one div with the given CSS class.
    /// </summary>
    private static void RenderPanelTitle(RenderTreeBuilder builder, string cssClass, string icon, Color iconColor, string title, RenderFragment? suffix = null)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", cssClass);
        builder.OpenComponent<MudIcon>(2);
        builder.AddComponentParameter(3, "Icon", icon);
        builder.AddComponentParameter(4, "Color", iconColor);
        builder.AddComponentParameter(5, "Class", "me-4");
        builder.CloseComponent();
        builder.OpenComponent<MudText>(6);
        builder.AddComponentParameter(7, "Typo", Typo.body2);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(content => content.AddContent(0, title)));
        builder.CloseComponent();
        builder.AddContent(9, suffix);
        builder.CloseElement();
    }

    /// <summary>
    /// Counts are read at render time, so three providers with two of them active display "(2 /
    /// 3)".
    /// </summary>
    private void RenderProviderCount(RenderTreeBuilder builder)
    {
        var count = Settings.EntraIdProviders.Count;
        var activeCount = Settings.EntraIdProviders.Count(x => x.Active);

        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.body2);
        builder.AddComponentParameter(2, "Class", "ms-2");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddContent(0, $"({activeCount} / {count})")));
        builder.CloseComponent();
    }

    /// <summary>
    /// Each field reads from and writes back to Settings.Windows through a lambda, so edits go
    /// straight into the model with no separate form state.
    /// </summary>
    private void RenderWindowsSettings(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(grid =>
        {
            // Grid items use sequences 0, 3, 6 and so on, because RenderGridItem consumes three
            // numbers per item (sequence, +1, +2).
            RenderGridItem(grid, 0, item => RenderSwitch(item, Localizer["Active"].Value, Settings.Windows.Active, value => Settings.Windows.Active = value));
            RenderGridItem(grid, 3, item => RenderTextField(item, Localizer["Display Name"].Value, Settings.Windows.DisplayName, value => Settings.Windows.DisplayName = value));
            RenderGridItem(grid, 6, item => RenderTextField(item, Localizer["Description"].Value, Settings.Windows.Description, value => Settings.Windows.Description = value));
            RenderGridItem(grid, 9, RenderDivider);
            RenderGridItem(grid, 12, item => RenderTextField(item, Localizer["Username Claim"].Value, Settings.Windows.ClaimSettings.UserClaim, value => Settings.Windows.ClaimSettings.UserClaim = value));
            RenderGridItem(grid, 15, item => RenderTextField(item, Localizer["Role Claim"].Value, Settings.Windows.ClaimSettings.RoleClaim, value => Settings.Windows.ClaimSettings.RoleClaim = value));
            RenderGridItem(grid, 18, RenderDivider);
            RenderGridItem(grid, 21, item => RenderRoleModeSelect(item, Localizer["User Role Mode"].Value, Settings.Windows.RoleSettings.UserMode, value => Settings.Windows.RoleSettings.UserMode = value));
            RenderGridItem(grid, 24, item => RenderRolesField(item, Localizer["User Roles"].Value, Settings.Windows.RoleSettings.UserRolesString, value => Settings.Windows.RoleSettings.UserRolesString = value, Settings.Windows.RoleSettings.UserRoles));
            RenderGridItem(grid, 27, item => RenderRoleModeSelect(item, Localizer["Admin Role Mode"].Value, Settings.Windows.RoleSettings.AdminMode, value => Settings.Windows.RoleSettings.AdminMode = value));
            RenderGridItem(grid, 30, item => RenderRolesField(item, Localizer["Admin Roles"].Value, Settings.Windows.RoleSettings.AdminRolesString, value => Settings.Windows.RoleSettings.AdminRolesString = value, Settings.Windows.RoleSettings.AdminRoles));
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Wraps content in a full-width MudItem (xs 12). Callers must space their sequence values at
    /// least three apart.
    /// </summary>
    private static void RenderGridItem(RenderTreeBuilder builder, int sequence, RenderFragment content)
    {
        builder.OpenComponent<MudItem>(sequence);
        builder.AddComponentParameter(sequence + 1, "xs", 12);
        builder.AddAttribute(sequence + 2, "ChildContent", content);
        builder.CloseComponent();
    }

    private static void RenderDivider(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDivider>(0);
        builder.AddComponentParameter(1, "Class", "mb-2");
        builder.CloseComponent();
    }

    /// <summary>
    /// A null label is allowed and is used by the grid cell switch. ValueChanged runs the setter
    /// through an EventCallback bound to this component, and Blazor re-renders the component after
    /// the callback runs.
    /// </summary>
    private void RenderSwitch(RenderTreeBuilder builder, string? label, bool value, Action<bool> onChanged)
    {
        builder.OpenComponent<MudSwitch<bool>>(0);
        builder.AddComponentParameter(1, "Color", Color.Success);
        builder.AddComponentParameter(2, "UncheckedColor", Color.Error);
        builder.AddComponentParameter(3, "Label", label);
        builder.AddComponentParameter(4, "Value", value);
        builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<bool>(this, onChanged));
        builder.CloseComponent();
    }

    private void RenderTextField(RenderTreeBuilder builder, string label, string value, Action<string> onChanged)
    {
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "Value", value);
        builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<string>(this, onChanged));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders the select followed by help text for the current value. The text is computed from
    /// the value passed at render time, so it updates on the re-render that follows a change.
    /// </summary>
    private void RenderRoleModeSelect(RenderTreeBuilder builder, string label, RoleMode value, Action<RoleMode> onChanged)
    {
        builder.OpenComponent<MudSelect<RoleMode>>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "Value", value);
        builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<RoleMode>(this, onChanged));
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(items =>
        {
            // Item sequences step by three for the same reason as in RenderGridItem. The display
            // texts double as localization keys.
            RenderRoleModeItem(items, 0, RoleMode.AllowAll, "Allow All");
            RenderRoleModeItem(items, 3, RoleMode.Allow, "Allow Defined");
            RenderRoleModeItem(items, 6, RoleMode.Deny, "Deny Defined");
            RenderRoleModeItem(items, 9, RoleMode.DenyAll, "Deny All");
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudText>(5);
        builder.AddComponentParameter(6, "Color", Color.Info);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(content => content.AddContent(0, GetRoleModeHelpText(value))));
        builder.CloseComponent();
    }

    private void RenderRoleModeItem(RenderTreeBuilder builder, int sequence, RoleMode mode, string text)
    {
        builder.OpenComponent<MudSelectItem<RoleMode>>(sequence);
        builder.AddComponentParameter(sequence + 1, "Value", mode);
        builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(content => content.AddContent(0, Localizer[text].Value)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders a text box for the comma-separated string and, under it, one small chip per entry in
    /// roles.
    /// </summary>
    private void RenderRolesField(RenderTreeBuilder builder, string label, string value, Action<string> onChanged, string[] roles)
    {
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "HelperText", Localizer["comma-separated list"].Value);
        // Immediate mode with a 100 ms debounce raises ValueChanged shortly after typing pauses,
        // instead of waiting for the field to lose focus.
        builder.AddComponentParameter(3, "DebounceInterval", 100d);
        builder.AddComponentParameter(4, "Immediate", true);
        builder.AddComponentParameter(5, "Value", value);
        builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, newValue =>
        {
            onChanged(newValue);
            // The explicit StateHasChanged re-runs the rendering lambdas, which pass the current
            // roles array again so that the chip list is rebuilt.
            StateHasChanged();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudChipSet<string>>(7);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(chips =>
        {
            foreach (var role in roles)
            {
                chips.OpenComponent<MudChip<string>>(0);
                chips.AddComponentParameter(1, "Size", Size.Small);
                chips.AddComponentParameter(2, "Label", true);
                chips.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddContent(0, role)));
                chips.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The grid shows Settings.EntraIdProviders directly, so any add, edit or remove on that list
    /// appears on the next render. An empty list shows an info alert instead of rows.
    /// </summary>
    private void RenderEntraIdProviders(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDataGrid<EntraIdProviderSettingsModel>>(0);
        builder.AddComponentParameter(1, "Items", Settings.EntraIdProviders);
        builder.AddComponentParameter(2, "Dense", true);
        builder.AddComponentParameter(3, "Hover", true);
        builder.AddComponentParameter(4, "Striped", true);
        builder.AddAttribute(5, "Columns", (RenderFragment)RenderEntraIdColumns);
        builder.AddAttribute(6, "NoRecordsContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudAlert>(0);
            content.AddComponentParameter(1, "Severity", Severity.Info);
            content.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, Localizer["No Entra ID Providers configured!"].Value)));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderEntraIdColumns(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TemplateColumn<EntraIdProviderSettingsModel>>(0);
        builder.AddComponentParameter(1, "Title", Localizer["Active"].Value);
        // The Add button sits in the footer template of the Active column and ignores the footer
        // context argument.
        builder.AddAttribute(2, "FooterTemplate", (RenderFragment<FooterContext<EntraIdProviderSettingsModel>>)(_ => footer =>
        {
            footer.OpenComponent<MudButton>(0);
            footer.AddComponentParameter(1, "StartIcon", AddIcon);
            footer.AddComponentParameter(2, "Variant", Variant.Text);
            footer.AddComponentParameter(3, "Size", Size.Small);
            footer.AddComponentParameter(4, "Color", Color.Success);
            footer.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateEntraIdProviderAsync));
            footer.AddAttribute(6, "ChildContent", (RenderFragment)(content => content.AddContent(0, Localizer["Add"].Value)));
            footer.CloseComponent();
        }));
        // Toggling the switch writes Active directly on the row's model. This also changes the
        // active count shown in the panel title.
        builder.AddAttribute(3, "CellTemplate", (RenderFragment<CellContext<EntraIdProviderSettingsModel>>)(context => cell =>
            RenderSwitch(cell, null, context.Item.Active, value => context.Item.Active = value)));
        builder.CloseComponent();

        builder.OpenComponent<PropertyColumn<EntraIdProviderSettingsModel, string>>(4);
        builder.AddComponentParameter(5, "Property", (Expression<Func<EntraIdProviderSettingsModel, string>>)(x => x.Name));
        builder.AddComponentParameter(6, "Title", Localizer["Name"].Value);
        builder.CloseComponent();

        builder.OpenComponent<PropertyColumn<EntraIdProviderSettingsModel, string>>(7);
        builder.AddComponentParameter(8, "Property", (Expression<Func<EntraIdProviderSettingsModel, string>>)(x => x.DisplayName));
        builder.AddComponentParameter(9, "Title", Localizer["Display Name"].Value);
        builder.CloseComponent();

        builder.OpenComponent<TemplateColumn<EntraIdProviderSettingsModel>>(10);
        builder.AddComponentParameter(11, "Title", Localizer["Actions"].Value);
        builder.AddAttribute(12, "CellTemplate", (RenderFragment<CellContext<EntraIdProviderSettingsModel>>)(context => cell =>
        {
            cell.OpenComponent<MudButtonGroup>(0);
            cell.AddComponentParameter(1, "OverrideStyles", false);
            cell.AddAttribute(2, "ChildContent", (RenderFragment)(group =>
            {
                group.OpenComponent<MudIconButton>(0);
                group.AddComponentParameter(1, "Icon", EditIcon);
                group.AddComponentParameter(2, "Color", Color.Info);
                // Each button captures its row item. The edit handler clones that item, and the
                // remove handler passes it to List.Remove.
                group.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditEntraIdProviderAsync(context.Item)));
                group.CloseComponent();

                group.OpenComponent<MudIconButton>(4);
                group.AddComponentParameter(5, "Icon", DeleteIcon);
                group.AddComponentParameter(6, "Color", Color.Error);
                group.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveEntraIdProviderAsync(context.Item)));
                group.CloseComponent();
            }));
            cell.CloseComponent();
        }));
        builder.CloseComponent();
    }

    #endregion
}
