/*
 * Tests of AuthConfigManager, each using a store file in a new folder. They cover the default
 * store written on first read, persisted settings waiting for a restart, provider name checks, and
 * comparing option types with null.
 */
using AdIntegration.Backend.Authentication.Options;
using AdIntegration.Backend.Authentication.Options.Abstract;

namespace AdIntegration.Tests;

public class AuthConfigManagerTests
{
    private static string NewStore() => Path.Combine(TestGateway.NewFolder(), "providers.store.bin");

    [Fact]
    public async Task FirstStartWritesDefaultStoreWithLocalhostAdminAndWindows()
    {
        var store = NewStore();
        var manager = TestGateway.AuthManager(store);

        var providers = await manager.GetConfiguredActiveProvidersAsync();

        // Reading a missing store creates the file with the defaults: the localhost admin
        // provider, then Windows.
        Assert.True(File.Exists(store));
        Assert.Collection(providers,
            p => Assert.IsType<LocalhostAdminProviderOptions>(p),
            p => Assert.Equal("Windows", Assert.IsType<WindowsAuthProviderOptions>(p).Metadata.Name));
        Assert.False(manager.RequireReboot);
    }

    [Fact]
    public async Task SavedStoreAppliesOnlyAfterRestart()
    {
        var store = NewStore();
        var manager = TestGateway.AuthManager(store);
        await manager.GetConfigurationAsync();

        // Persisting for after restart sets RequireReboot but keeps the loaded configuration in
        // use; GetLatestConfigurationAsync reads the new one.
        await manager.PersistConfigurationAfterRestartAsync(new AuthOptions { LocalhostIsAdmin = false });

        Assert.True(manager.RequireReboot);
        Assert.True((await manager.GetConfigurationAsync())!.LocalhostIsAdmin);
        Assert.False((await manager.GetLatestConfigurationAsync())!.LocalhostIsAdmin);
        // A new manager over the same store stands for a restart: it loads the saved values and
        // has no reboot pending.
        var restarted = TestGateway.AuthManager(store);
        Assert.False((await restarted.GetConfigurationAsync())!.LocalhostIsAdmin);
        Assert.False(restarted.RequireReboot);
    }

    [Fact]
    public async Task ReservedAndTakenProviderNamesAreRefused()
    {
        var manager = TestGateway.AuthManager(NewStore());
        await manager.PersistConfigurationAfterRestartAsync(new AuthOptions
        {
            OpenIdProviders = [new OpenIdProviderOptions { WellKnownProvider = WellKnownProvider.EntraId, Metadata = { Name = "Corp" } }]
        });

        // Names are compared ignoring case, and the built-in names are taken although only Corp
        // was saved.
        Assert.False(await manager.IsProviderNameFreeAsync("LocalHost"));
        Assert.False(await manager.IsProviderNameFreeAsync("WINDOWS"));
        Assert.False(await manager.IsProviderNameFreeAsync("corp"));
        Assert.True(await manager.IsProviderNameFreeAsync("partner"));
    }

    [Fact]
    public void OptionsCompareWithNullWithoutThrowing()
    {
        AuthOptions? noOptions = null;
        WindowsAuthProviderOptions? noWindows = null;

        // A null on the left of == or != must not be dereferenced.
        Assert.True(noOptions == null);
        Assert.True(noOptions != new AuthOptions());
        Assert.True(noWindows == null);
        Assert.False(noWindows != null);
    }
}
