using FluentValidation;
using FluentValidation.Results;

namespace AdIntegration.Backend.Validation;
internal static class FluentValidationExtensions
{
   public static async Task<List<ValidationFailure>> ValidateAsync<TRequest>(
       this IEnumerable<IValidator<TRequest>> validators,
       ValidationContext<TRequest> validationContext,
       CancellationToken cancellationToken = default
   )
   {
      // No validators means no failures, and an empty list is returned.
      if (!validators.Any())
         return [];

      // Runs all validators at once, each on its own context with the same instance, property chain
      // and selector, so that each result holds only its own failures.
      var validationResults = await Task.WhenAll( validators.Select( v => v.ValidateAsync(
         new ValidationContext<TRequest>( validationContext.InstanceToValidate, validationContext.PropertyChain, validationContext.Selector ),
         cancellationToken ) ) );

      return [
         ..validationResults
            .SelectMany( r => r.Errors )
            .Where( f => f != null )
      ];
   }

    public static Dictionary<string, string[]> ToDictionary(this List<ValidationFailure> failures)
    {
        // Null or empty input gives an empty dictionary.
        if( failures?.Count > 0 == false)
        {
            return new();
        }
        // Failures with the same property name are merged into one array, in their original order.
        return failures
            .GroupBy( e => e.PropertyName, e => e.ErrorMessage )
            .ToDictionary( g => g.Key, g => g.ToArray() );
            
    }
}
