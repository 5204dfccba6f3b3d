/*
 * Maps each update category to its installer name string and throws ArgumentOutOfRangeException
 * for any value not listed, such as an undefined value cast to the enum.
 */
using System;

namespace Elsa.AutoUpdate
{
   public static class UpdateCategoryExtension
   {
      public static string ToInstallerName(this UpdateCategory category)
      {
         return category switch
         {
            UpdateCategory.MelsanixOnline => "sugulaw_online",
            UpdateCategory.MelsanixOnlineDev => "sugulaw_online_dev",
            UpdateCategory.Mellatia => "mellatia",
            UpdateCategory.MellatiaDev => "mellatia_dev",
            UpdateCategory.MelsanixLicense => "sugulaw_license",
            UpdateCategory.MelsanixLicenseDev => "sugulaw_license_dev",
            _ => throw new ArgumentOutOfRangeException(nameof(category), category, null)
         };
      }
   }
}
