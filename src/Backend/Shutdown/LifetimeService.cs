/*
 * Wraps application stop and restart: stopping signals the host through IHostApplicationLifetime,
 * and restarting is delegated to Program.RestartApplicationAsync.
 */
using Microsoft.Extensions.Hosting;

namespace AdIntegration.Backend.Shutdown;

internal class LifetimeService
{
    private readonly IHostApplicationLifetime _applicationLifetime;

    public LifetimeService(IHostApplicationLifetime applicationLifetime)
    {
        _applicationLifetime = applicationLifetime;
    }

    public void ShutdownApplication()
    {
        // Only requests shutdown and returns at once; the host stops asynchronously afterwards.
        _applicationLifetime.StopApplication();
    }

    public async Task RestartApplicationAsync()
    {
        await Program.RestartApplicationAsync();
    }
}
