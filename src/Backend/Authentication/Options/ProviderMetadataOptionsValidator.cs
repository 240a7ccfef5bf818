/*
 * Requires a non-empty provider name that AuthConfigManager reports as free. Because the rule uses
 * MustAsync, FluentValidation must run this validator through ValidateAsync, and a synchronous
 * Validate call throws.
 */
using AdIntegration.Frontend.Common.Constants;
using FluentValidation;

namespace AdIntegration.Backend.Authentication.Options;

internal sealed class ProviderMetadataOptionsValidator : AbstractValidator<ProviderMetadataOptions>
{
    public ProviderMetadataOptionsValidator(AuthConfigManager authConfigManager)
    {
        RuleFor(x => x.Name)
            .NotEmpty().WithMessage(SharedConstantStrings.Validation.Authentication.Metadata.NameCannotBeEmpty)
            .MustAsync(async (name, token) => await authConfigManager.IsProviderNameFreeAsync(name, token)).WithMessage(SharedConstantStrings.Validation.Authentication.Metadata.NameAlreadyExists);
    }
}
