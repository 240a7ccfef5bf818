/*
 * Validates OpenID providers, but only those marked EntraId; every other WellKnownProvider passes
 * with no rule checked. For EntraId it requires a name, an absolute HTTPS authority, a GUID client
 * id and a non-empty secret.
 */
using AdIntegration.Backend.Authentication.Options.Abstract;
using AdIntegration.Frontend.Common.Constants;
using FluentValidation;

namespace AdIntegration.Backend.Authentication.Options.Validators;

public sealed class OpenIdProviderOptionsValidator : AbstractValidator<OpenIdProviderOptions>
{
    public OpenIdProviderOptionsValidator()
    {
        When(x => x.WellKnownProvider == WellKnownProvider.EntraId, RulesForEntraId);
    }

    private void RulesForEntraId()
    {
        RuleFor(x => x.Metadata.Name)
            .NotEmpty().WithMessage(SharedConstantStrings.Validation.Authentication.Metadata.NameCannotBeEmpty);

        RuleFor(x => x.Options.Authority)
            .NotEmpty().WithMessage(SharedConstantStrings.Validation.Authentication.EntraId.InstanceCannotBeEmpty)
            .Must(BeUrl).WithMessage(SharedConstantStrings.Validation.Authentication.EntraId.InstanceMustUrl)
            .Must(BeHttpsUrl).WithMessage(SharedConstantStrings.Validation.Authentication.EntraId.InstanceMustHttpsUrl);

        RuleFor(x => x.Options.ClientId)
            .NotEmpty().WithMessage(SharedConstantStrings.Validation.Authentication.EntraId.ClientIdCannotBeEmpty)
            .Must(BeGuid).WithMessage(SharedConstantStrings.Validation.Authentication.EntraId.TenantIdMustGuid);

        RuleFor(x => x.Options.ClientSecret)
            .NotEmpty().WithMessage(SharedConstantStrings.Validation.Authentication.EntraId.ClientSecretCannotBeEmpty);
    }

    private bool BeUrl(string url)
    {
        return Uri.TryCreate(url, UriKind.Absolute, out var uri)
            && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
    }

    public bool BeHttpsUrl(string url)
    {
        return Uri.TryCreate(url, UriKind.Absolute, out Uri? result) && result.Scheme == Uri.UriSchemeHttps;
    }

    /// <summary>
    /// Guid.TryParse accepts several layouts, so hyphenated, braced and plain 32-digit forms all
    /// pass.
    /// </summary>
    private static bool BeGuid(string guidSring) => Guid.TryParse(guidSring, out _);

}
