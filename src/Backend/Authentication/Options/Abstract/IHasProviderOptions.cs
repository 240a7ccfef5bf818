/*
 * Covariant in T, so options of a derived type also serve as base-typed ones.
 */
namespace AdIntegration.Backend.Authentication.Options.Abstract;

public interface IHasProviderOptions<out T>
{
    T Options { get; }
}
