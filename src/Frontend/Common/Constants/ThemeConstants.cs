/*
 * Holds the shared MudBlazor theme, whose light and dark palettes use the same primary color.
 */
using MudBlazor;

namespace AdIntegration.Frontend.Common.Constants;
internal static class ThemeConstants
{
   public static readonly MudTheme AppTheme = new()
   {
      PaletteLight = new PaletteLight()
      {
         Primary = "#004280" // blau
      },
      PaletteDark = new PaletteDark()
      {
         Primary = "#004280" // blau
      }
   };
}
