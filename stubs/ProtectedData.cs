// Stand-in for Windows DPAPI (System.Security.Cryptography.ProtectedData), which exists on Windows
// only. It hands on to ASP.NET Core Data Protection, with its keys in a folder under the user's
// local application data. The scope and the entropy are part of the purpose, so data protected with
// another Salt fails to unprotect with a CryptographicException, as under DPAPI.
using Microsoft.AspNetCore.DataProtection;

namespace System.Security.Cryptography;

public enum DataProtectionScope
{
    CurrentUser,
    LocalMachine
}

public static class ProtectedData
{
    private static readonly IDataProtectionProvider _provider = DataProtectionProvider.Create(new DirectoryInfo(
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "oases", "keys")));

    public static byte[] Protect(byte[] userData, byte[]? optionalEntropy, DataProtectionScope scope)
        => CreateProtector(optionalEntropy, scope).Protect(userData);

    public static byte[] Unprotect(byte[] encryptedData, byte[]? optionalEntropy, DataProtectionScope scope)
        => CreateProtector(optionalEntropy, scope).Unprotect(encryptedData);

    private static IDataProtector CreateProtector(byte[]? optionalEntropy, DataProtectionScope scope)
        => _provider.CreateProtector(nameof(ProtectedData), scope.ToString(), Convert.ToBase64String(optionalEntropy ?? []));
}
