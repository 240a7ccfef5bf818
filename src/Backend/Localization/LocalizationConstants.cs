/*
 * Shared localisation settings: the resource folder name and the offered languages, currently
 * English only.
 */
namespace AdIntegration.Backend.Localization;

public static class LocalizationConstants
{
    public const string ResourcesPath = "Resources";

    public static readonly LanguageCode[] SupportedLanguages = [new LanguageCode("en-US", "English")];
}
