/*
 * Renders the token configuration page in bUnit with a dialog provider and drives it like a user
 * would. It imports a settings string, edits inputs by index and clicks Save, Reset or Reload by
 * button text. Page.OpenAsync can seed the store first and waits until the form inputs exist, so
 * later steps can address them by position. Other tests cover the TimeSpanPicker's mask and check
 * that the validation service gathers every registered validator's failures once each.
 */
using System.Text;
using System.Text.Json;
using AdIntegration.Backend.JwtToken;
using AdIntegration.Backend.Validation;
using AdIntegration.Frontend.Components;
using AdIntegration.Frontend.Pages.Config.TokenConfig;
using AdIntegration.Frontend.Pages.Config.TokenConfig.Model;
using Bunit;
using FluentValidation;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;

namespace AdIntegration.Tests;

public class TokenPageTests
{
    /// <summary>
    /// Used both as the import text and, once parsed, to seed the store. AcceptAll is a JSON
    /// boolean here, while the stored options hold it as the text "False".
    /// </summary>
    private const string SettingsJson = """
        {"BaseUri":"https://target.example/","AcceptAll":false,"Key":"c2VjcmV0LWtleS1vZi1hdC1sZWFzdC0zMi1ieXRlcy0hIQ==","SigningAlgorithm":"HS384",
         "Issuer":"gateway","Audience":"target","TokenParameter":"token","RedirectParameter":"target","TokenExpiration":"00:05:00"}
        """;

    /// <summary>
    /// Holds the context, dialog provider, rendered page and store path; each test disposes Context
    /// itself.
    /// </summary>
    private sealed record Page(BunitContext Context, IRenderedComponent<MudDialogProvider> Dialogs, IRenderedComponent<Token> Cut, string Store)
    {
        public static async Task<Page> OpenAsync(TokenConfigOptions? stored = null)
        {
            var dir = TestGateway.NewFolder();
            var store = Path.Combine(dir, "token.config.bin");
            if (stored is not null)
            {
                await TestGateway.TokenManager(store).PersistConfigurationAsync(stored);
            }

            var context = TestGateway.CreateContext(dir);
            context.Render<MudPopoverProvider>();
            var dialogs = context.Render<MudDialogProvider>();
            var cut = context.Render<Token>();
            // Waits until the page has loaded and rendered its inputs.
            cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindAll("form input")));
            return new Page(context, dialogs, cut, store);
        }

        public void Click(string text) => Cut.FindAll("button").First(b => b.TextContent.Trim() == text).Click();

        /// <summary>
        /// Reads the value attribute of the n-th form input, or "" if it has none. Indexes follow
        /// form order: per the assertions, 0 is BaseUri, 2 is Key, 3 is Issuer and 7 is
        /// SigningAlgorithm.
        /// </summary>
        public string Value(int input) => Cut.FindAll("form input")[input].GetAttribute("value") ?? "";

        /// <summary>
        /// Opens the dialog, types the string and presses its Import button. Unless confirm is
        /// false, it then waits for the Confirm button and presses it.
        /// </summary>
        public void Import(string settingsString, bool confirm = true)
        {
            Click("Import");
            Dialogs.WaitForAssertion(() => Dialogs.Find("textarea"));
            Dialogs.Find("textarea").Change(settingsString);
            Dialogs.FindAll("button").First(b => b.TextContent.Trim() == "Import").Click();
            if (confirm)
            {
                Dialogs.WaitForAssertion(() => Dialogs.FindAll("button").First(b => b.TextContent.Trim() == "Confirm").Click());
            }
        }
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task ImportedSettingsFillTheFormAndSaveStoresThem(bool base64)
    {
        var page = await Page.OpenAsync();
        await using var _ = page.Context;

        // In the base64 case the JSON is encoded as UTF-16 bytes (Encoding.Unicode) and then as
        // Base64.
        page.Import(base64 ? Convert.ToBase64String(Encoding.Unicode.GetBytes(SettingsJson)) : SettingsJson);

        page.Cut.WaitForAssertion(() => Assert.Equal("https://target.example/", page.Value(0)));
        Assert.Equal("gateway", page.Value(3));
        Assert.Equal("HS384", page.Value(7));
        var before = await File.ReadAllBytesAsync(page.Store);

        page.Click("Save");

        // Waits until Save has actually changed the file's bytes.
        page.Cut.WaitForAssertion(() => Assert.NotEqual(before, File.ReadAllBytes(page.Store)));
        var stored = (await TestGateway.TokenManager(page.Store).GetConfigurationAsync())!;
        // The false AcceptAll from the JSON is stored as the text "False".
        Assert.Equal(("target", "HS384", "00:05:00", "False"), (stored.RedirectParameter, stored.SigningAlgorithm, stored.TokenExpiration, stored.AcceptAll));
    }

    [Fact]
    public async Task ReloadReadsTheStoreAndResetDropsUnsavedEdits()
    {
        // Parses the same JSON into options to seed the store.
        var stored = TokenConfigManager.GetFromSettingsString(SettingsJson)!;
        var page = await Page.OpenAsync(stored);
        await using var _ = page.Context;
        // Edits Issuer without saving; Reset has to drop this edit.
        page.Cut.FindAll("form input")[3].Change("edited");

        page.Click("Reset");
        page.Cut.WaitForAssertion(() => Assert.Equal("gateway", page.Value(3)));

        // Rewrites the store without going through the page, so only Reload can bring the new
        // Issuer into the form.
        stored.Issuer = "written-elsewhere";
        await TestGateway.TokenManager(page.Store).PersistConfigurationAsync(stored);
        page.Click("Reload");
        page.Cut.WaitForAssertion(() => Assert.Equal("written-elsewhere", page.Value(3)));
    }

    [Theory]
    [InlineData(2, "'Key' must not be empty.")]
    [InlineData(6, "Cannot be empty")]
    public async Task SaveWithAnEmptyRequiredFieldShowsTheErrorAndStoresNothing(int input, string error)
    {
        var page = await Page.OpenAsync(TokenConfigManager.GetFromSettingsString(SettingsJson)!);
        await using var _ = page.Context;
        var before = await File.ReadAllBytesAsync(page.Store);

        // Input 2 (Key) shows FluentValidation's default message, while input 6 shows the page's
        // own message.
        page.Cut.FindAll("form input")[input].Change("");
        page.Click("Save");

        page.Cut.WaitForAssertion(() => Assert.Contains(error, page.Cut.Markup));
        Assert.Equal(before, await File.ReadAllBytesAsync(page.Store));
    }

    [Fact]
    public async Task AnInvalidSettingsStringChangesNothing()
    {
        var page = await Page.OpenAsync(TokenConfigManager.GetFromSettingsString(SettingsJson)!);
        await using var _ = page.Context;

        // An invalid string closes the dialog without ever showing a Confirm step.
        page.Import("not a settings string", confirm: false);

        page.Dialogs.WaitForAssertion(() => Assert.Empty(page.Dialogs.FindAll("textarea")));
        Assert.DoesNotContain("Confirm", page.Dialogs.Markup);
        Assert.Equal("gateway", page.Value(3));
    }

    [Fact]
    public async Task TokenExpirationTakesAnyHourAndShowsTheNewValue()
    {
        await using var context = TestGateway.CreateContext(TestGateway.NewFolder());
        var reported = TimeSpan.Zero;
        // The picker starts at 30 seconds, and every value it reports is captured in reported.
        var picker = context.Render<TimeSpanPicker>(p => p.Add(x => x.Value, TimeSpan.FromSeconds(30)).Add(x => x.ValueChanged, v => reported = v));
        var field = picker.FindComponent<MudTextField<string>>();
        var mask = (PatternMask)field.Instance.Mask;

        // What the mask makes of the typed digits, then the debounced value the field reports.
        mask.Clear();
        // Six digits fill hh, mm and ss in turn, so 154500 becomes 15:45:00.
        mask.Insert("154500");
        // Invokes the field's ValueChanged with the mask's text, as typing would.
        await picker.InvokeAsync(() => field.Instance.ValueChanged.InvokeAsync(mask.Text));

        Assert.Equal(new TimeSpan(15, 45, 0), reported);
        picker.WaitForAssertion(() => Assert.Equal("15:45:00", field.Instance.HelperText));
    }

    [Fact]
    public async Task EachRegisteredValidatorReportsItsFailuresOnce()
    {
        await using var context = TestGateway.CreateContext(TestGateway.NewFolder());
        // Registers a validator for TokenConfigModel alongside the app's own. The service has to
        // merge both without repeating the Key error.
        context.Services.AddScoped<IValidator<TokenConfigModel>>(_ => new InlineValidator<TokenConfigModel> { v => v.RuleFor(m => m.Issuer).NotEmpty() });

        var errors = await context.Services.GetRequiredService<IValidationService>().ValidateAsync(new TokenConfigModel());

        // Each key must hold exactly one message, so a repeated message would fail the assertion.
        Assert.Equal(["'Key' must not be empty."], errors["Key"]);
        Assert.Equal(["'Issuer' must not be empty."], errors["Issuer"]);
    }
}
