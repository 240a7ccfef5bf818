/*
 * FluentValidation rules for the token settings form. The key, signing algorithm, token and
 * redirect parameters and expiration must be set, and the base URI must be a non-empty absolute
 * http or https URL unless AcceptAll is on.
 */
using AdIntegration.Frontend.Common.Constants;
using AdIntegration.Frontend.Pages.Config.TokenConfig.Model;
using FluentValidation;

namespace AdIntegration.Frontend.Pages.Config.TokenConfig.Validation;

public class TokenConfigModelValidator : AbstractValidator<TokenConfigModel>
{
    public TokenConfigModelValidator()
    {
        // By default each When applies to every earlier rule in the chain, so with AcceptAll true
        // neither the empty check nor the URL check runs.
        RuleFor(x => x.BaseUri)
            .NotEmpty()
            .WithMessage(SharedConstantStrings.Validation.TokenConfig.IsRequired)
            .When(m => !m.AcceptAll)
            .Must(BeUrl)
            .WithMessage(SharedConstantStrings.Validation.TokenConfig.BaseUrlMustBeUrl)
            .When(m => !m.AcceptAll);
        
        RuleFor(x => x.Key)
            .NotEmpty();

        // For an enum, NotEmpty fails on its default value, so the zero-valued algorithm is
        // rejected.
        RuleFor(x => x.SigningAlgorithm)
            .NotEmpty()
            .WithMessage(SharedConstantStrings.Validation.TokenConfig.IsRequired)
            .IsInEnum()
            .WithMessage(SharedConstantStrings.Validation.TokenConfig.SigningAlgorithmIsInvalid);

        RuleFor(x => x.TokenParameter)
            .NotEmpty()
            .WithMessage(SharedConstantStrings.Validation.TokenConfig.IsRequired);

        RuleFor(x => x.RedirectParameter)
            .NotEmpty()
            .WithMessage(SharedConstantStrings.Validation.TokenConfig.IsRequired);

        // NotEmpty rejects TimeSpan.Zero, so the expiration must be non-zero.
        RuleFor(x => x.TokenExpiration)
            .NotEmpty()
            .WithMessage(SharedConstantStrings.Validation.TokenConfig.IsRequired);
    }

    private bool BeUrl(string url)
    {
        return Uri.TryCreate(url, UriKind.Absolute, out var res)
               && (res.Scheme == Uri.UriSchemeHttp || res.Scheme == Uri.UriSchemeHttps);
    }
}
