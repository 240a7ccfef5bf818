/*
 * Stores the authentication configuration as DPAPI-protected JSON on disk and hands out clones of
 * it to the rest of the backend. It keeps two snapshots. The applied one is loaded once and then
 * served for the life of the process. The saved one follows the latest write, so comparing the two
 * tells whether a restart is pending. One semaphore serialises the first load and every persist.
 * When no file exists, the first load writes a default config with localhost admin and an active
 * Windows provider. Provider and role lookups match names case-insensitively against the applied
 * snapshot.
 */
using System.Collections.Immutable;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using AdIntegration.Backend.Authentication.Options;
using AdIntegration.Backend.Authentication.Options.Abstract;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Server.IISIntegration;
using Microsoft.Extensions.Options;
using File = System.IO.File;

namespace AdIntegration.Backend.Authentication;

/// <summary>
/// Bound from the "Authentication" configuration section by the registrar; it controls where the
/// file lives and how it is protected.
/// </summary>
internal sealed class AuthConfigManagerOptions
{
    /// <summary>
    /// The default is a file under the local application data folder, and the directory is created
    /// on the first persist if it is missing.
    /// </summary>
    public string ConfigFilePath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"oases/providers.store.bin");
    public string? Salt { get; set; }
    /// <summary>
    /// Salt bytes are passed as the optional DPAPI entropy, and a null or empty Salt means no
    /// entropy; a file can only be unprotected with the same Salt and scope that were used to write
    /// it.
    /// </summary>
    public byte[]? Entrophy
    {
        get
        {
            if (!string.IsNullOrEmpty(Salt))
            {
                return System.Text.Encoding.Default.GetBytes(Salt);
            }

            return null;
        }
    }
    /// <summary>
    /// LocalMachine lets any account on the machine unprotect the file, while CurrentUser ties it
    /// to the writing account.
    /// </summary>
    public DataProtectionScope ProtectionScope { get; set; } = DataProtectionScope.LocalMachine;
}

internal sealed class AuthConfigManager
{
    private readonly AuthConfigManagerOptions _options;
    private readonly IHttpContextAccessor? _contextAccessor;
    /// <summary>
    /// A count of 1 makes this an async mutex; SemaphoreSlim is not reentrant, so code already
    /// holding it must not wait on it again.
    /// </summary>
    private SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

    /// <summary>
    /// The applied snapshot is fixed at first load, while the saved one tracks the latest write.
    /// </summary>
    private AuthOptions? _appliedAuthOptions;
    private AuthOptions? _savedAuthOptions;
    /// <summary>
    /// Stopwatch timestamp of the newest accepted load or write; a persist whose timestamp, taken
    /// before it waited for the lock, is older is dropped. Example: write A stamps 100, write B
    /// stamps 105 and gets the lock first and stores 105, then A sees 105 &gt; 100 and returns
    /// without writing.
    /// </summary>
    private long _lastWriteStart;

    public AuthConfigManager(IOptions<AuthConfigManagerOptions> options, IHttpContextAccessor? contextAccessor = null)
    {
        _options = options.Value;
        _contextAccessor = contextAccessor;
    }

    /// <summary>
    /// This is true when nothing has been applied yet or when a persisted config differs from the
    /// applied one, as AuthOptions.Equals judges; it is the exact negation of IsCurrentConfig.
    /// </summary>
    public bool RequireReboot => _appliedAuthOptions?.Equals(_savedAuthOptions) != true;
    public bool IsCurrentConfig => _appliedAuthOptions?.Equals(_savedAuthOptions) == true;

    private void EnsureCreated(FileInfo fileInfo)
    {
    }

    /// <summary>
    /// Double-checked load: the unlocked check serves the cached snapshot cheaply, and the check
    /// under the lock stops two callers from both reading the file.
    /// </summary>
    public async ValueTask<AuthOptions?> GetConfigurationAsync(CancellationToken cancellationToken = default)
    {
        // assume valid once loaded once, don't reload
        if (_appliedAuthOptions is not null)
        {
            return _appliedAuthOptions.Clone();
        }

        await _semaphore.WaitAsync(cancellationToken);
        try
        {
            // Another caller may have finished loading while this one waited on the semaphore.
            if (_appliedAuthOptions is not null)
            {
                return _appliedAuthOptions.Clone();
            }

            if (!File.Exists(_options.ConfigFilePath))
            {
                // doLock is false because the semaphore is already held here; waiting again would
                // deadlock.
                await PersistConfigurationAsync(new AuthOptions
                {
                    LocalhostIsAdmin = true,
                    WindowsAuthentiction = new WindowsAuthProviderOptions
                    {
                        Metadata = new ProviderMetadataOptions
                        {
                            Active = true,
                            Name = "Windows",
                        }
                    }
                }, false, cancellationToken);

                // The default just written becomes the applied config as well.
                _appliedAuthOptions = _savedAuthOptions;
                return _appliedAuthOptions?.Clone();
            }

            // The file is unprotected with the same entropy and scope before deserialising; a
            // mismatch makes ProtectedData throw CryptographicException.
            await using var jsonStream = new MemoryStream(ProtectedData.Unprotect(await File.ReadAllBytesAsync(_options.ConfigFilePath, cancellationToken), _options.Entrophy, _options.ProtectionScope), false);
            var options = await JsonSerializer.DeserializeAsync<AuthOptions>(jsonStream, cancellationToken: cancellationToken);

            // Both snapshots now match, so RequireReboot is false until the next persist.
            _appliedAuthOptions = _savedAuthOptions = options;
            _lastWriteStart = Stopwatch.GetTimestamp();
            return _appliedAuthOptions?.Clone();
        }
        finally
        {
            _semaphore.Release();
        }
    }

    /// <summary>
    /// Returns the most recently persisted config, which may not be applied yet, and falls back to
    /// a full load when nothing has been saved.
    /// </summary>
    public async ValueTask<AuthOptions?> GetLatestConfigurationAsync(CancellationToken cancellationToken = default)
    {
        if (_savedAuthOptions is not null)
        {
            return _savedAuthOptions.Clone();
        }

        await GetConfigurationAsync(cancellationToken);
        return _savedAuthOptions?.Clone();
    }

    private async Task PersistConfigurationAsync(AuthOptions options, bool doLock, CancellationToken cancellationToken = default)
    {
        // The timestamp is taken before the lock wait, so arrival order and not lock order decides
        // which write wins.
        var now = Stopwatch.GetTimestamp();
        if (doLock)
        {
            await _semaphore.WaitAsync(cancellationToken);
        }

        try
        {
            if (_lastWriteStart > now)
            {
                return;
            }

            _lastWriteStart = now;

            var fileInfo = new FileInfo(_options.ConfigFilePath);
            if (fileInfo.Directory?.Exists == false)
            {
                fileInfo.Directory?.Create();
            }

            // Serialises into memory first because ProtectedData.Protect needs the whole plaintext
            // as one array.
            await using var jsonMemoryStream = new MemoryStream();
            await JsonSerializer.SerializeAsync(jsonMemoryStream, options, cancellationToken: cancellationToken);

            var encryptedBytes = ProtectedData.Protect(jsonMemoryStream.ToArray(), _options.Entrophy, _options.ProtectionScope);

            await File.WriteAllBytesAsync(fileInfo.FullName, encryptedBytes, cancellationToken);
            // Only the saved snapshot changes, and the running process keeps the applied one.
            _savedAuthOptions = options;
        }
        finally
        {
            if (doLock)
            {
                _semaphore.Release();
            }
        }
    }

    /// <summary>
    /// The written config takes effect only once a new process loads it; until then RequireReboot
    /// reports true.
    /// </summary>
    public Task PersistConfigurationAfterRestartAsync(AuthOptions options, CancellationToken cancellationToken = default)
    {
        return PersistConfigurationAsync(options, true, cancellationToken);
    }

    /// <summary>
    /// The Windows provider matches only while it is Active, but OpenID providers match by name
    /// regardless of Active. An unknown name, such as the empty string the handler passes for an
    /// identity without an authentication type, gets DenyAll for both roles.
    /// </summary>
    public async ValueTask<RoleOptions?> GetRoleOptionsForAsync(string name, CancellationToken cancellationToken = default)
    {
        if (_appliedAuthOptions is null)
        {
            await GetConfigurationAsync(cancellationToken);
        }

        if (_appliedAuthOptions?.WindowsAuthentiction is
            {
                Metadata.Name: var winName
            } && winName.Equals(name, StringComparison.OrdinalIgnoreCase) &&
            _appliedAuthOptions.WindowsAuthentiction.Metadata.Active)
        {
            return _appliedAuthOptions.WindowsAuthentiction.RoleOptions;
        }


        var provider = _appliedAuthOptions!.OpenIdProviders.FirstOrDefault(x =>
            x.Metadata.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        if (provider is not null)
        {
            return provider.RoleOptions;
        }

        return new RoleOptions
        {
            AdminRoleMode = RoleMode.DenyAll,
            UserRoleMode = RoleMode.DenyAll,
        };
    }

    /// <summary>
    /// "LocalhostImplicit" is compared case-sensitively, and the other names are compared ignoring
    /// case. The Windows provider is returned even when inactive, and the result is null when no
    /// OpenID provider matches.
    /// </summary>
    public async ValueTask<IAuthConfigProvider?> GetProviderByNameAsync(string name,
        CancellationToken cancellationToken = default)
    {
        if (_appliedAuthOptions is null)
        {
            await GetConfigurationAsync(cancellationToken);
        }

        if (_appliedAuthOptions is null)
        {
            return null;
        }

        if (name.Equals("LocalhostImplicit"))
        {
            return new LocalhostAdminProviderOptions();
        }

        if (name.Equals(_appliedAuthOptions.WindowsAuthentiction.Metadata.Name, StringComparison.OrdinalIgnoreCase))
        {
            return _appliedAuthOptions.WindowsAuthentiction;
        }

        return _appliedAuthOptions.OpenIdProviders.Find(x => name.Equals(x.Metadata.Name, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// The order is localhost (when enabled), then the Windows provider, then the active OpenID
    /// providers in stored order.
    /// </summary>
    public async ValueTask<IReadOnlyCollection<IAuthConfigProvider>> GetConfiguredActiveProvidersAsync(CancellationToken cancellationToken = default)
    {
        if ((await GetConfigurationAsync(cancellationToken)) is not { } options)
        {
            return Array.Empty<IAuthConfigProvider>();
        }

        var validProviders = new List<IAuthConfigProvider>();
        if (options.LocalhostIsAdmin)
        {
            validProviders.Add(new LocalhostAdminProviderOptions());
        }

        if (options.WindowsAuthentiction.Metadata.Active)
        {
            validProviders.Add(options.WindowsAuthentiction);
        }

        foreach (var oidc in options.OpenIdProviders)
        {
            if (oidc.Metadata.Active)
            {
                validProviders.Add(oidc);
            }
        }

        return validProviders.ToImmutableList();
    }

    /// <summary>
    /// Checks the saved config so that names added since the last restart count as taken.
    /// "localhost" and "windows" are always reserved, and an unavailable config reports no name as
    /// free.
    /// </summary>
    public async ValueTask<bool> IsProviderNameFreeAsync(string name, CancellationToken cancellationToken = default)
    {
        if (await GetLatestConfigurationAsync(cancellationToken) is not { } options)
        {
            return false;
        }

        name = name.ToLowerInvariant();
        if (name is "localhost" or "windows")
        {
            return false;
        }

        if (options.OpenIdProviders.Any(x => x.Metadata.Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Compares the current request's authentication type with the provider name, ignoring case;
    /// outside a request, or for an anonymous user, it returns false.
    /// </summary>
    public bool IsUserAuthenticatedWith(IAuthConfigProvider provider)
    {
        if (_contextAccessor is null)
        {
            return false;
        }

        if (_contextAccessor?.HttpContext is not { } ctx || ctx.User?.Identity?.IsAuthenticated != true ||
            ctx.User.Identity.AuthenticationType is null)
        {
            return false;
        }

        return ctx.User.Identity.AuthenticationType.Equals(provider.Metadata.Name,
            StringComparison.OrdinalIgnoreCase);
    }
}
