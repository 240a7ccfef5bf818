/*
 * Holds the OpenID Connect client settings for one provider, with a shallow clone and value
 * equality that ignores scope order.
 */
using System;
using System.Linq;

namespace AdIntegration.Backend.Authentication.Options;

public sealed class OpenIdConnectOptions 
{
    public string ClientId { get; set; } = "";
    public string ClientSecret { get; set; } = "";
    public string Authority { get; set; } = "";
    public string[] Scopes { get; set; } = ["openid", "profile", "email"];
    public string ResponseType { get; set; } = "id_token";
    public string ResponseMode { get; set; } = "form_post";
    public string RedirectUrlParameter { get; set; } = "ReturnUrl";

    /// <summary>
    /// Scopes is copied by reference, so the clone and the source share one array until either
    /// property is given a new array.
    /// </summary>
    public OpenIdConnectOptions Clone() => new()
    {
        ClientId = ClientId,
        ClientSecret = ClientSecret,
        Authority = Authority,
        Scopes = Scopes,
        ResponseType = ResponseType,
        ResponseMode = ResponseMode,
        RedirectUrlParameter = RedirectUrlParameter,
    };


    public bool Equals(OpenIdConnectOptions? other)
    {
        if (ReferenceEquals(this, other))
            return true;
        if (other is null)
            return false;

        // Scopes are sorted before they are compared, so ["openid", "email"] equals ["email",
        // "openid"], but a repeated scope still makes the two differ.
        return ClientId.Equals(other.ClientId) &&
            ClientSecret.Equals(other.ClientSecret) &&
            Authority.Equals(other.Authority) &&
            Scopes.Order().SequenceEqual(other.Scopes.Order()) &&
            ResponseType.Equals(other.ResponseType) &&
            ResponseMode.Equals(other.ResponseMode) &&
            RedirectUrlParameter.Equals(other.RedirectUrlParameter);
    }

    public override bool Equals(object? obj) => Equals(obj as OpenIdConnectOptions);
    /// <summary>
    /// Scopes.Length stands in for the array, so the hash ignores scope order just as Equals does.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(ClientId, ClientSecret, Authority, Scopes.Length, ResponseType, ResponseMode, RedirectUrlParameter);
}
