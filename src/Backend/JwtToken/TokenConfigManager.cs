/*
 * Keeps the token configuration in a DPAPI-encrypted JSON file and caches the last loaded or
 * written object in memory. Reads hand out clones, so callers cannot change the cache. A
 * single-slot semaphore serialises file access, and reads check the cache again after acquiring
 * it. The first read creates a missing file with empty defaults. Settings strings in raw JSON or
 * Base64 form are parsed separately, without touching the file.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Options;

namespace AdIntegration.Backend.JwtToken;

public sealed class TokenConfigManager
{
    private readonly TokenConfigManagerOptions _options;
    /// <summary>
    /// Null until the first successful load or write; after that, reads skip the file unless
    /// loadFromFile is true.
    /// </summary>
    private TokenConfigOptions? _optionsCache;
    /// <summary>
    /// Stopwatch timestamp of the most recent write that went through; each new write is compared
    /// against it.
    /// </summary>
    private long _lastWriteStart;
    private SemaphoreSlim _semaphore = new(1, 1);

    public TokenConfigManager(IOptions<TokenConfigManagerOptions> options)
    {
        _options = options.Value;
    }

    public async ValueTask<TokenConfigOptions?> GetConfigurationAsync(bool loadFromFile = false, CancellationToken cancellationToken = default)
    {
        if (_optionsCache is not null && !loadFromFile)
        {
            return _optionsCache.Clone();
        }

        await _semaphore.WaitAsync(cancellationToken);
        try
        {
            // Repeated inside the lock because another caller may have filled the cache while this
            // one waited.
            if (_optionsCache is not null && !loadFromFile)
            {
                return _optionsCache.Clone();
            }

            if (!File.Exists(_options.ConfigFilePath))
            {
                // doLock is false because this method already holds the semaphore, and
                // SemaphoreSlim is not reentrant, so waiting on it again would never return.
                await PersistConfigurationAsync(new(), false, cancellationToken: cancellationToken);
                _optionsCache = new TokenConfigOptions();
                return _optionsCache.Clone();
            }

            var encryptedFileBytes = await File.ReadAllBytesAsync(_options.ConfigFilePath, cancellationToken);
            // Throws CryptographicException when the file was protected with other entropy,
            // another scope, or on another machine. The finally block still releases the
            // semaphore.
            var decryptedConfigFileBytes = ProtectedData.Unprotect(encryptedFileBytes, _options.Entrophy, _options.ProtectionScope);

            // The writer protects MemoryStream.GetBuffer(), which can include zeroed spare
            // capacity after the JSON, so trailing '\0' characters are stripped before
            // deserialising.
            var jsonString = Encoding.UTF8.GetString(decryptedConfigFileBytes).Trim().TrimEnd('\0');
            // A file holding JSON null leaves the cache null and returns null, so the next read
            // goes to the file again.
            _optionsCache = JsonSerializer.Deserialize<TokenConfigOptions>(jsonString);
            return _optionsCache?.Clone();
        }
        finally
        {
            _semaphore.Release();
        }
    }

    private async Task PersistConfigurationAsync(TokenConfigOptions options, bool doLock, CancellationToken cancellationToken = default)
    {
        // The timestamp is taken before waiting for the lock, so a write that waited behind a
        // newer write is dropped.
        var now = Stopwatch.GetTimestamp();
        if (doLock)
        {
            await _semaphore.WaitAsync(cancellationToken);
        }

        try
        {
            // The comparison is strictly greater, so two writes with equal timestamps both
            // proceed, in lock order.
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

            await using var jsonMemoryStream = new MemoryStream();
            await JsonSerializer.SerializeAsync(jsonMemoryStream, options, cancellationToken: cancellationToken);
            // GetBuffer returns the whole underlying array, which may be longer than the written
            // JSON; the reader trims the resulting zero bytes.
            var encryptedFileBytes = ProtectedData.Protect(jsonMemoryStream.GetBuffer(), _options.Entrophy, _options.ProtectionScope);
            await File.WriteAllBytesAsync(fileInfo.FullName, encryptedFileBytes, cancellationToken);
            // The cache holds the given object itself; later reads clone from it without opening
            // the file.
            _optionsCache = options;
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
    /// This overload takes the semaphore, so it must not be called from code that already holds it.
    /// </summary>
    public Task PersistConfigurationAsync(TokenConfigOptions options, CancellationToken cancellationToken = default)
        => PersistConfigurationAsync(options, true, cancellationToken);

    /// <summary>
    /// Accepts either JSON starting with '{' or Base64 of UTF-16 JSON. recursive is set on the
    /// decoded pass, so a second Base64 layer is rejected. Any exception yields false, with options
    /// left as a fresh default instance.
    /// </summary>
    private static bool TryParseSettingsString(string settingsString, out TokenConfigOptions options, bool recursive = false)
    {
        options = new TokenConfigOptions();
        try
        {
            if (!settingsString.TrimStart().StartsWith('{'))
            {
                if (recursive)
                {
                    return false;
                }

                var settingsBytes = Convert.FromBase64String(settingsString);
                // Encoding.Unicode is UTF-16 little-endian. Base64 of UTF-8 bytes would decode to
                // characters that do not start with '{', and the string would be rejected.
                var jsonString = Encoding.Unicode.GetString(settingsBytes);
                return TryParseSettingsString(jsonString, out options, true);
            }

            var deserializedOptions = JsonSerializer.Deserialize<TokenConfigOptions>(settingsString);
            if (deserializedOptions is null)
            {
                return false;
            }

            options = deserializedOptions;
            return true;
        }
        catch (JsonException)
        {
            return false;
        }
        catch (FormatException)
        {
            return false;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Turns the try-pattern result into null on failure.
    /// </summary>
    public static TokenConfigOptions? GetFromSettingsString(string settingsString)
    {
        if (TryParseSettingsString(settingsString, out var options, false))
        {
            return options;
        }

        return null;
    }
}
