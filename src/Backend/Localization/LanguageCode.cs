/*
 * Pairs a culture name such as "en-US" with the name shown to users.
 */
namespace AdIntegration.Backend.Localization;

public sealed record LanguageCode(string Code, string DisplayName);
