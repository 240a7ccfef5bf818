/*
 * Renders the Provider configuration page in bUnit on a fresh store folder and clicks its buttons
 * by their visible text. One test seeds an incomplete Entra ID entry and checks that Save lists
 * the validation errors and leaves the store file unchanged byte for byte. The other flips the
 * first switch and saves. It then checks the restart message and that a separate manager reads the
 * new value, and finally that Reset brings back the applied setting.
 */
using AdIntegration.Backend.Authentication;
using AdIntegration.Backend.Authentication.Options;
using AdIntegration.Backend.Authentication.Options.Abstract;
using AdIntegration.Frontend.Pages.Config.ProviderConfig;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;

namespace AdIntegration.Tests;

public class ProviderPageTests
{
    /// <summary>
    /// Clicks the first button whose trimmed text equals text, and throws if there is none.
    /// </summary>
    private static void Click(IRenderedComponent<Provider> cut, string text) =>
        cut.FindAll("button").First(b => b.TextContent.Trim() == text).Click();

    [Fact]
    public async Task SaveWithIncompleteEntraIdEntryListsErrorsAndStoresNothing()
    {
        var dir = TestGateway.NewFolder();
        var store = Path.Combine(dir, "providers.store.bin");
        // What the page's own mapping stores for an entry with an empty instance and tenant.
        await TestGateway.AuthManager(store).PersistConfigurationAfterRestartAsync(new AuthOptions
        {
            OpenIdProviders = [new OpenIdProviderOptions { WellKnownProvider = WellKnownProvider.EntraId, Metadata = { Name = "corp" }, Options = { Authority = "/v2.0" } }]
        });
        // A snapshot of the store bytes, used later to prove that Save wrote nothing.
        var before = await File.ReadAllBytesAsync(store);
        await using var context = TestGateway.CreateContext(dir);
        // The popover provider has to be in the render tree for the page's MudBlazor popovers.
        context.Render<MudPopoverProvider>();
        var cut = context.Render<Provider>();
        cut.WaitForAssertion(() => Assert.Contains("corp", cut.Markup));

        Click(cut, "Save");

        cut.WaitForAssertion(() =>
        {
            Assert.Contains("Validation Errors", cut.Markup);
            Assert.Contains("Instance must be a valid url!", cut.Markup);
            Assert.Contains("TenantId cannot be empty!", cut.Markup);
            Assert.Contains("ClientSecret cannot be empty!", cut.Markup);
        });
        Assert.Equal(before, await File.ReadAllBytesAsync(store));
    }

    [Fact]
    public async Task SaveStoresForNextRestartAndResetBringsBackAppliedSettings()
    {
        var dir = TestGateway.NewFolder();
        await using var context = TestGateway.CreateContext(dir);
        context.Render<MudPopoverProvider>();
        var cut = context.Render<Provider>();
        cut.WaitForAssertion(() => Assert.Contains("Localhost Provider Settings", cut.Markup));
        Assert.DoesNotContain("Please restart the app", cut.Markup);

        // The first switch is the localhost-is-admin setting, as the check on LocalhostIsAdmin
        // after saving shows.
        cut.FindAll("input.mud-switch-input")[0].Change(false);
        Click(cut, "Save");

        cut.WaitForAssertion(() => Assert.Contains("Please restart the app to apply the changes.", cut.Markup));
        // RequireReboot is set, so the saved value is pending until restart while the page keeps
        // showing the applied one.
        Assert.True(context.Services.GetRequiredService<AuthConfigManager>().RequireReboot);
        // A separate manager on the same file reads what Save wrote.
        var restarted = await TestGateway.AuthManager(Path.Combine(dir, "providers.store.bin")).GetConfigurationAsync();
        Assert.False(restarted!.LocalhostIsAdmin);

        Click(cut, "Reset");

        // Reset restores the applied value, so the switch is checked again.
        cut.WaitForAssertion(() => Assert.True(cut.FindAll("input.mud-switch-input")[0].HasAttribute("checked")));
    }
}
