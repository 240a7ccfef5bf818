using System.Security.Claims;

namespace AdIntegration.Backend.Security;

/// <summary>
/// Information about the current user, read from its claims.
/// </summary>
public interface IUserInfoProvider
{
    /// <summary>
    /// The current user.
    /// </summary>
    ClaimsPrincipal Principal { get; }

    /// <summary>
    /// The e-mail address, falling back to the preferred user name, else "&lt;unkown&gt;".
    /// </summary>
    string GetEmail();

    /// <summary>
    /// The name to show, falling back to the e-mail.
    /// </summary>
    string GetDisplayName();

    /// <summary>
    /// Up to two upper-case initials of the display name.
    /// </summary>
    string GetFirstLetters();

    /// <summary>
    /// A colour such as "#1aff03" derived from the initials.
    /// </summary>
    string GetUserColorHex();
}
