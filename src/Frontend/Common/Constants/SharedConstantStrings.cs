/*
 * Supplies UI strings through static properties grouped in nested classes. Each read looks up a
 * key in a resource set for the current culture. The key is either the property name or the
 * English text itself. A missing entry or a failed lookup falls back to the key, so the English
 * text or the name is shown instead.
 */
using System.Resources;

namespace AdIntegration.Frontend.Common.Constants;

public static class SharedConstantStrings
{
   // ReSharper disable once MemberCanBePrivate.Global
   public const string SharedConstatStringsId = nameof(AdIntegration) + "." + nameof(Frontend) + "." + nameof(Common) + "." + nameof(SharedConstantStrings);
   private static readonly ResourceManager? rm;

   static SharedConstantStrings()
   {
      // The base name built from the nameof parts is
      // AdIntegration.Frontend.Common.SharedConstantStrings, searched in the assembly that holds
      // this class.
      rm = new ResourceManager( SharedConstatStringsId, typeof(SharedConstantStrings).Assembly );
   }
   /// <summary>
   /// Returns the resource text for the key, or the key itself when there is no manager, no entry
   /// for the culture or its fallbacks, or the lookup throws.
   /// </summary>
   private static string Localize(string key)
   {
#pragma warning disable IL2026 // We need all constant strings.
      if (rm is null)
         return key;
      try
      {
         // The culture is read at call time, so the text follows the culture current on the
         // calling thread when the property is accessed.
         return rm!.GetString(key, System.Globalization.CultureInfo.CurrentCulture) ?? key;
      }
      catch
      {
         return key;
      }
#pragma warning restore IL2026 // We need all constant strings.
   }

   /// <summary>
   /// These properties are computed, not cached: every read calls Localize again, so a culture
   /// change shows on the next read.
   /// </summary>
   public static class Buttons
   {
      public static string Confirm => Localize(nameof(Confirm));
      public static string Delete => Localize(nameof(Delete));
      public static string Cancel => Localize(nameof(Cancel));
      public static string Create => Localize(nameof(Create));
      public static string Save => Localize(nameof(Save));
      public static string Close => Localize(nameof(Close));
      public static string Reload => Localize(nameof(Reload));
      public static string Reset => Localize(nameof(Reset));
      public static string Import => Localize(nameof(Import));
   }

   public static class Titles
   {
      /// <summary>
      /// Here the key is the English sentence, so the fallback still shows readable text when no
      /// resource entry exists.
      /// </summary>
      public static string CreateNewEntraIdProvider => Localize("Create new Entra Id (Azure Ad) Provider");
      /// <summary>
      /// The key becomes "Delete Confirmation", distinct from Buttons.Delete, whose key is just
      /// "Delete".
      /// </summary>
      public static string Delete => Localize(nameof(Delete) + " Confirmation");
   }

   /// <summary>
   /// Messages shown by validation rules, nested by the settings area they check.
   /// </summary>
   public static class Validation
   {
      public static string ValidationCardHeader => Localize("Validation Errors");

      public static class TokenConfig
      {
         public static string IsRequired => Localize("Cannot be empty");
         public static string BaseUrlMustBeUrl => Localize("Must be a valid URL");
         public static string SigningAlgorithmIsInvalid => Localize("Invalid signing algorithm");
      }

      public static class Authentication
      {

         public static class Metadata
         {
            public static string NameCannotBeEmpty => Localize("Name cannot be empty!");
            public static string NameAlreadyExists => Localize("Provider with this name already exists!");
            public static string AtLeastOneProviderHasToBeActive => Localize("At least a single provider has to be active!");
         }

         public static class ClaimSettings
         {
            public static string UsernameClaimCannotBeEmpty => Localize("'Username' claim type cannot be empty!");
            public static string RoleClaimCannotBeEmpty => Localize("'Role' claim type cannot be empty!");
         }

         public static class EntraId
         {
            public static string InstanceCannotBeEmpty => Localize("Instance cannot be empty!");
            public static string InstanceMustUrl => Localize("Instance must be a valid url!");
            public static string InstanceMustHttpsUrl => Localize("Instance must be a secure url!");
            public static string InstanceMustEndWithSlash => Localize("Instance must end with '/'!");
            public static string TenantIdCannotBeEmpty => Localize("TenantId cannot be empty!");
            public static string TenantIdMustGuid => Localize("TenantId must be a guid!");
            public static string ClientIdCannotBeEmpty => Localize("ClientId cannot be empty!");
            public static string ClientIdMustGuid => Localize("ClientId must be a guid!");
            public static string ClientSecretCannotBeEmpty => Localize("ClientSecret cannot be empty!");
         }
      }
   }
}
