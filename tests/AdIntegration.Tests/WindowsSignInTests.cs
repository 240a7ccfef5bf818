/*
 * Tests sign-in through the Negotiate handler. Without credentials, the login link must answer 401
 * with a single Negotiate challenge and no auth cookie; with a Kerberos ticket, it must redirect
 * to returnUrl and greet the principal. The second test starts a KDC via the realm script, copies
 * the script's export lines into both the managed and native environment, gets a ticket with kinit
 * and only then starts the gateway. The finally block kills the KDC by the pid the script writes.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Claims;
using AdIntegration.Backend.Authentication.Options;

namespace AdIntegration.Tests;

/// <summary>
/// "Login with Windows" on Kestrel's Negotiate handler behind the IIS stand-in, against a Kerberos
/// realm from stubs/kerberos-realm.sh (Debian's krb5-kdc, krb5-admin-server and krb5-user).
/// </summary>
public class WindowsSignInTests
{
    // GSSAPI reads the native environment, which Environment.SetEnvironmentVariable leaves alone.
    [DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);

    /// <summary>
    /// Sets the variable in both places, so .NET code and native GSSAPI see the same value.
    /// </summary>
    private static void SetEnvironment(string name, string value)
    {
        Environment.SetEnvironmentVariable(name, value);
        setenv(name, value, 1);
    }

    /// <summary>
    /// Starts a process and writes input to its stdin, then closes stdin so the process stops
    /// waiting for more. Returns stdout, and fails the test on a non-zero exit code.
    /// </summary>
    private static string Run(string file, string arguments, string input = "")
    {
        using var process = Process.Start(new ProcessStartInfo(file, arguments) { RedirectStandardInput = true, RedirectStandardOutput = true })!;
        process.StandardInput.Write(input);
        process.StandardInput.Close();
        // Reading stdout to the end before WaitForExit keeps a full output pipe from blocking the
        // process.
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
        return output;
    }

    private static async Task<TestGateway> StartGatewayAsync()
    {
        var dir = TestGateway.NewFolder();
        // Only Windows authentication is active, and the user name is taken from ClaimTypes.Name.
        await TestGateway.AuthManager(Path.Combine(dir, "providers.store.bin")).PersistConfigurationAfterRestartAsync(new AuthOptions
        {
            WindowsAuthentiction = new WindowsAuthProviderOptions { Metadata = { Active = true }, ClaimOptions = { UsernameClaim = ClaimTypes.Name } }
        });
        return await TestGateway.StartAsync(dir);
    }

    [Fact]
    public async Task WithoutTicketTheChallengeAsksForNegotiate()
    {
        await using var gateway = await StartGatewayAsync();
        using var client = gateway.CreateClient();

        var response = await client.GetAsync("/account/externallogin/Windows?returnUrl=/account/info");

        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        Assert.Equal("Negotiate", response.Headers.WwwAuthenticate.Single().Scheme);
        Assert.DoesNotContain(response.Headers.TryGetValues("Set-Cookie", out var cookies) ? cookies : [], c => c.StartsWith(".AspNetCore.Cookies"));
    }

    [Fact]
    public async Task KerberosUserSignsInWithWindowsAndIsGreeted()
    {
        var realm = TestGateway.NewFolder();
        // Binding to port 0 gets a free port number, which is then released for the KDC to use.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var root = AppContext.BaseDirectory;
        // Walks up from the test binaries until it reaches the folder that contains
        // stubs/kerberos-realm.sh.
        while (!File.Exists(Path.Combine(root, "stubs", "kerberos-realm.sh")))
        {
            root = Path.GetDirectoryName(root)!;
        }

        var exports = Run("bash", $"{root}/stubs/kerberos-realm.sh {realm} {port}");
        try
        {
            foreach (var line in exports.Split('\n').Where(l => l.StartsWith("export ")))
            {
                // The name runs from after "export " (7 characters) to the first '=', and the
                // value is everything after that '=', so "export A=b=c" sets A to "b=c".
                var (name, value) = (line[7..line.IndexOf('=')], line[(line.IndexOf('=') + 1)..]);
                SetEnvironment(name, value);
            }

            // The credential cache lives in the realm folder, so kinit writes the ticket there and
            // the client's credentials read it from there.
            SetEnvironment("KRB5CCNAME", $"FILE:{realm}/ccache");
            // The password is sent through stdin; Run fails the test if kinit exits with an error.
            Run("kinit", "alice@GATEWAY.TEST", "alice-password\n");
            // The gateway is started only after the environment and the ticket are in place.
            await using var gateway = await StartGatewayAsync();
            using var client = new HttpClient(new HttpClientHandler
            {
                AllowAutoRedirect = false, CookieContainer = new CookieContainer(), Credentials = CredentialCache.DefaultCredentials
            }) { BaseAddress = new UriBuilder(gateway.BaseUri) { Host = "localhost" }.Uri };

            var login = await client.GetAsync("/account/externallogin/Windows?returnUrl=/account/info");

            Assert.Equal(HttpStatusCode.Redirect, login.StatusCode);
            Assert.Equal("/account/info", login.Headers.Location!.OriginalString);
            Assert.Contains("Hello: alice@GATEWAY.TEST", await client.GetStringAsync("/account/info"));
        }
        finally
        {
            // Stops the KDC using the pid the script wrote to kdc.pid in the realm folder.
            Process.GetProcessById(int.Parse(File.ReadAllText(Path.Combine(realm, "kdc.pid")))).Kill();
        }
    }
}
