/*
 * Settings for TokenConfigManager: where the encrypted file lives, the DPAPI scope, and an
 * optional salt used as extra entropy.
 */
using System.Security.Cryptography;
using System.Text;

namespace AdIntegration.Backend.JwtToken;

public sealed class TokenConfigManagerOptions
{
    public string? Salt { get; set; }

    public byte[]? Entrophy
    {
        get
        {
            // A null or empty Salt gives null entropy, so only the scope protects the file.
            // Changing Salt makes files written earlier unreadable.
            if (!string.IsNullOrEmpty(Salt))
            {
                return Encoding.Default.GetBytes(Salt);
            }

            return null;
        }
    }

    public string ConfigFilePath { get; set; } =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "oases/token.config.bin");
    
    public DataProtectionScope ProtectionScope { get; set; } = DataProtectionScope.LocalMachine;
}
