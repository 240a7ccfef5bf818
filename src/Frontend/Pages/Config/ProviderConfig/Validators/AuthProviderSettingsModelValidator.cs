/*
 * Validates the whole settings set: each Entra ID entry through the injected validator, unique
 * entry names, and at least one active provider.
 */
using AdIntegration.Frontend.Common.Constants;
using AdIntegration.Frontend.Pages.Config.ProviderConfig.Models;
using FluentValidation;

namespace AdIntegration.Frontend.Pages.Config.ProviderConfig.Validators;

public sealed class AuthProviderSettingsModelValidator : AbstractValidator<AuthProviderSettingsModel> {
    public AuthProviderSettingsModelValidator(IValidator<EntraIdProviderSettingsModel> entraIdValidator) {
        // The count includes the entry itself, so when two entries share a name each gets a count
        // of 2 and both fail. The comparison is case-sensitive.
        RuleForEach(x => x.EntraIdProviders)
            .SetValidator(entraIdValidator)
            .Must((root, entra) => root.EntraIdProviders.Count(x => x.Name.Equals(entra.Name)) <= 1)
            .WithMessage(SharedConstantStrings.Validation.Authentication.Metadata.NameAlreadyExists);
        
        // Windows, Localhost or any Entra ID entry counts toward this check.
        RuleFor(x => x)
            .Must(x => x.Windows.Active || x.Localhost.Active || x.EntraIdProviders.Any(y => y.Active))
            .WithMessage(SharedConstantStrings.Validation.Authentication.Metadata.AtLeastOneProviderHasToBeActive);
    }
}
