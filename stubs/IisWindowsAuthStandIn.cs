// Stands in for IIS's Windows authentication off Windows. Under IIS the host registers the
// authentication scheme "Windows" in front of the app; here a hosting startup, which ASP.NET Core
// runs at start from the application's assembly, registers "Windows" forwarding to Kestrel's
// "Negotiate" handler, which WindowsAuthProviderOptions adds.
using Microsoft.AspNetCore.Authentication.Negotiate;

[assembly: HostingStartup(typeof(AdIntegration.Stubs.IisWindowsAuthStandIn))]

namespace AdIntegration.Stubs;

public sealed class IisWindowsAuthStandIn : IHostingStartup
{
    public void Configure(IWebHostBuilder builder)
    {
        builder.ConfigureServices(services => services.AddAuthentication()
            .AddPolicyScheme("Windows", "Windows", options => options.ForwardDefault = NegotiateDefaults.AuthenticationScheme));
    }
}
