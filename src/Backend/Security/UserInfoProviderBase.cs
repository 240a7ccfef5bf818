/*
 * Derives display data from the ClaimsPrincipal that a subclass supplies: email, display name,
 * initials, and a colour computed from the initials. Each getter tries several claim types in
 * order and then falls back to the next getter. So the display name can end up as the email value,
 * and the colour depends only on the initials.
 */
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;

namespace AdIntegration.Backend.Security;

internal abstract class UserInfoProviderBase : IUserInfoProvider
{
    public abstract ClaimsPrincipal Principal { get; }

    /// <inheritdoc />
    public string GetEmail()
    {
        // Tries "email", then ClaimTypes.Email, then "preferred_username"; if none is present, the
        // placeholder is returned.
        return Principal.FindFirstValue("email")
               ?? Principal.FindFirstValue(ClaimTypes.Email)
               ?? Principal.FindFirstValue("preferred_username")
               ?? "<unkown>";
    }

    /// <inheritdoc />
    public string GetDisplayName()
    {
        // Prefers ClaimTypes.Name, then "name", then "preferred_username", and finally whatever
        // GetEmail returns.
        return Principal.FindFirstValue(ClaimTypes.Name)
               ?? Principal.FindFirstValue("name")
               ?? Principal.FindFirstValue("preferred_username")
               ?? GetEmail();
    }

    /// <inheritdoc />
    public string GetFirstLetters()
    {
        ReadOnlySpan<char> displayName = GetDisplayName().AsSpan();
        if (displayName == "<unkown>")
        {
            return "-u";
        }

        StringBuilder builder = new StringBuilder(2);

        char? firstLetter = null;
        char? secondLetter = null;

        // Takes the first letter anywhere in the name plus the first letter after the last
        // whitespace. "Jane Mary Doe" gives "JD" and "Ann" gives "A". "Ann 42 Bo" gives "AB",
        // because non-letters after a space leave nextLetter set.
        bool nextLetter = false;
        foreach (var c in displayName)
        {
            if (char.IsWhiteSpace(c))
            {
                nextLetter = true;
                continue;
            }

            if (!firstLetter.HasValue && char.IsLetter(c))
            {
                firstLetter = c;
                continue;
            }

            if (!nextLetter || !char.IsLetter(c))
            {
                continue;
            }

            secondLetter = c;
            nextLetter = false;
        }

        if (firstLetter != null)
        {
            builder.Append(firstLetter.Value);
        }

        if (secondLetter != null)
        {
            builder.Append(secondLetter.Value);
        }

        // A name without letters, such as digits only, yields "-u".
        if (builder.Length == 0)
        {
            return "-u";
        }

        return builder.ToString().ToUpperInvariant();
    }

    /// <inheritdoc />
    public string GetUserColorHex()
    {
        var firstLetter = GetFirstLetters();
        // Encoding.Default is UTF-8 on .NET Core. The first three MD5 bytes become lowercase hex,
        // so the same initials always give the same "#rrggbb" colour.
        byte[] hashArr = _md5.ComputeHash(Encoding.Default.GetBytes(firstLetter));
        var first3Values = hashArr.Take(3);
        var hexString = string.Concat(first3Values.Select(b => $"{b:X2}")).ToLowerInvariant();
        return "#" + hexString;
    }

    /// <summary>
    /// Each provider instance creates and holds its own MD5 object.
    /// </summary>
    private readonly MD5 _md5 = MD5.Create();
}
