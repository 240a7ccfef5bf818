namespace AdIntegration.Backend.Validation;

/// <summary>
/// Validates models with every validator registered for their type.
/// </summary>
public interface IValidationService
{
    /// <summary>
    /// A delegate for MudForm's Validation parameter that validates one property of the model.
    /// </summary>
    Func<object, string, Task<IEnumerable<string>?>> ValidateValue<TRequest>();

    /// <summary>
    /// As <see cref="ValidateValue{TRequest}()"/>, with the model type inferred from the argument.
    /// </summary>
    Func<object, string, Task<IEnumerable<string>?>> ValidateValue<TRequest>(TRequest b);

    Task<IDictionary<string, string[]>> ValidateAsync<TRequest>(TRequest model, CancellationToken cancellationToken = default);

    Task<IDictionary<string, string[]>> ValidateAsync<TRequest>(TRequest model, Action<FluentValidation.Internal.ValidationStrategy<TRequest>> options, CancellationToken cancellationToken = default);

    Task<IEnumerable<string>> ValidatePropertyAsync<TRequest>(TRequest model, string propertyName, CancellationToken cancellationToken = default);
}
