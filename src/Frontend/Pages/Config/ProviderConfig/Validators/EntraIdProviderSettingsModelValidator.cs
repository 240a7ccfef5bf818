/*
 * Checks one Entra ID provider entry: a name, an https Instance ending in a slash, GUID-formatted
 * tenant and client IDs, a non-empty secret, and both claim names. Each rule attaches its own
 * shared message constant, so the page can show which field failed and why. The predicates below
 * are plain string checks on the property value.
 */
using AdIntegration.Backend.Authentication;
using AdIntegration.Frontend.Common.Constants;
using AdIntegration.Frontend.Pages.Config.ProviderConfig.Models;
using FluentValidation;

namespace AdIntegration.Frontend.Pages.Config.ProviderConfig.Validators;

internal sealed class EntraIdProviderSettingsModelValidator : AbstractValidator<EntraIdProviderSettingsModel> {
    public EntraIdProviderSettingsModelValidator(AuthConfigManager authConfigManager) {
        RuleFor(x => x.Name)
            .NotEmpty()
            .WithMessage(SharedConstantStrings.Validation.Authentication.Metadata.NameCannotBeEmpty);

        // The checks narrow step by step: an absolute http address passes BeUrl but fails
        // BeHttpsUrl, and an https address without a trailing slash fails only EndWithSlash.
        RuleFor(x => x.Instance)
            .NotEmpty()
            .WithMessage(SharedConstantStrings.Validation.Authentication.EntraId.InstanceCannotBeEmpty)
            .Must(BeUrl)
            .WithMessage(SharedConstantStrings.Validation.Authentication.EntraId.InstanceMustUrl)
            .Must(BeHttpsUrl)
            .WithMessage(SharedConstantStrings.Validation.Authentication.EntraId.InstanceMustHttpsUrl)
            .Must(EndWithSlash)
            .WithMessage(SharedConstantStrings.Validation.Authentication.EntraId.InstanceMustEndWithSlash);

        // Tenant and client IDs share BeGuid, so any form Guid.TryParse reads, with or without
        // hyphens or braces, is accepted.
        RuleFor(x => x.TenantId)
            .NotEmpty()
            .WithMessage(SharedConstantStrings.Validation.Authentication.EntraId.TenantIdCannotBeEmpty)
            .Must(BeGuid)
            .WithMessage(SharedConstantStrings.Validation.Authentication.EntraId.TenantIdMustGuid);

        RuleFor(x => x.ClientId)
            .NotEmpty()
            .WithMessage(SharedConstantStrings.Validation.Authentication.EntraId.ClientIdCannotBeEmpty)
            .Must(BeGuid)
            .WithMessage(SharedConstantStrings.Validation.Authentication.EntraId.ClientIdMustGuid);

        RuleFor(x => x.ClientSecret)
            .NotEmpty()
            .WithMessage(SharedConstantStrings.Validation.Authentication.EntraId.ClientSecretCannotBeEmpty);

        // The claim names are nested properties, so clearing either field in the form fails here.
        RuleFor(x => x.ClaimSettings.UserClaim)
            .NotEmpty()
            .WithMessage(SharedConstantStrings.Validation.Authentication.ClaimSettings.UsernameClaimCannotBeEmpty);

        RuleFor(x => x.ClaimSettings.RoleClaim)
            .NotEmpty()
            .WithMessage(SharedConstantStrings.Validation.Authentication.ClaimSettings.RoleClaimCannotBeEmpty);
    }

    /// <summary>
    /// Relative strings fail TryCreate with UriKind.Absolute, and only the http and https schemes
    /// count as URLs here.
    /// </summary>
    private bool BeUrl(string url) {
        return Uri.TryCreate(url, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
    }

    public bool BeHttpsUrl(string url) {
        return Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.Scheme == Uri.UriSchemeHttps;
    }

    private static bool BeGuid(string guidSring) {
        return Guid.TryParse(guidSring, out _);
    }

    private static bool EndWithSlash(string url) {
        return url.EndsWith('/');
    }
}
