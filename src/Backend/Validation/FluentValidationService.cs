/*
 * Runs every registered FluentValidation validator for a model type and returns the failures as a
 * map keyed by property name. Property checks pass an IncludeProperties strategy through the same
 * path, then keep only that property's entry. ValidateValue wraps this as a delegate that takes an
 * untyped model and a property name. Its overload ignores the passed model and only lets the
 * compiler infer TRequest.
 */
using FluentValidation;
using FluentValidation.Results;
using Microsoft.Extensions.DependencyInjection;

namespace AdIntegration.Backend.Validation;

public sealed class FluentValidationService : IValidationService
{
    private readonly IServiceProvider _serviceProvider;

    public FluentValidationService(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    /// <inheritdoc />
    public Func<object, string, Task<IEnumerable<string>?>> ValidateValue<TRequest>()
        => async (model, propertyName) =>
        {
            // The model is cast to TRequest, so a model of another type throws
            // InvalidCastException when the delegate runs.
            return await ValidatePropertyAsync<TRequest>((TRequest)model, propertyName);
        };

    /// <inheritdoc />
    public Func<object, string, Task<IEnumerable<string>?>> ValidateValue<TRequest>(TRequest b)
        => ValidateValue<TRequest>();

    public async Task<IDictionary<string, string[]>> ValidateAsync<TRequest>(TRequest model, CancellationToken cancellationToken = default)
    {
        // Validators are resolved from the injected provider on each call, and all registrations
        // for IValidator<TRequest> are run together.
        var validators = _serviceProvider.GetServices<IValidator<TRequest>>();
        var context = new ValidationContext<TRequest>(model);
        List<ValidationFailure> errors = await validators.ValidateAsync(context, cancellationToken);
        return errors.ToDictionary();
    }

    public async Task<IDictionary<string, string[]>> ValidateAsync<TRequest>(TRequest model, Action<FluentValidation.Internal.ValidationStrategy<TRequest>> options, CancellationToken cancellationToken = default)
    {
        var validators = _serviceProvider.GetServices<IValidator<TRequest>>();
        // The strategy callback can restrict which rules run, as ValidatePropertyAsync does with a
        // single property.
        var context = ValidationContext<TRequest>.CreateWithOptions(model, options);
        List<ValidationFailure> errors = await validators.ValidateAsync(context, cancellationToken);
        return errors.ToDictionary();
    }

    public async Task<IEnumerable<string>> ValidatePropertyAsync<TRequest>(TRequest model, string propertyName, CancellationToken cancellationToken = default)
    {
        var results = await ValidateAsync(
            model,
            options => options.IncludeProperties(propertyName),
            cancellationToken
        );

        // Keys are compared exactly, so failures stored under nested or differently cased keys are
        // left out. A valid property yields an empty sequence.
        return results.Where(x => x.Key == propertyName).SelectMany(x => x.Value);
    }
}
