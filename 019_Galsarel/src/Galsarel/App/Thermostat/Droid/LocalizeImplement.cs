using System.Globalization;
using System.Threading;
using UsingResxLocalization;
using Xamarin.Forms;

[assembly: Dependency(typeof(Galsarel.App.Thermostat.Droid.LocalizeImplement))]

namespace Galsarel.App.Thermostat.Droid
{
    /// <summary>
    /// The culture of the device's locale (its language alone when .NET has no culture for the pair),
    /// and the culture set for the app's thread.
    /// </summary>
    public class LocalizeImplement : ILocalize
    {
        public CultureInfo GetCurrentCultureInfo()
        {
            Java.Util.Locale locale = Java.Util.Locale.Default;
            try
            {
                return new CultureInfo(string.IsNullOrEmpty(locale.Country) ? locale.Language : locale.Language + "-" + locale.Country);
            }
            catch (CultureNotFoundException)
            {
                return new CultureInfo(locale.Language);
            }
        }

        public void SetLocale(CultureInfo ci)
        {
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }
    }
}
