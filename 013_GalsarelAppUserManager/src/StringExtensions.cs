using System.Globalization;

namespace Galsarel.App.UserManager
{
    public static class StringExtensions
    {
        /// <summary>
        /// A language code with its region, as the account site names it: "it" gives "it_IT".
        /// </summary>
        public static string AddRegion(this string culture)
        {
            return CultureInfo.CreateSpecificCulture(culture).Name.Replace("-", "_");
        }
    }
}
