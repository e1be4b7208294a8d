/*
 * Registered with the Xamarin.Forms DependencyService, so shared code that asks for IDeviceUtils
 * gets the device's 24-hour clock setting, read from the application context rather than from an
 * activity.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Galsarel.App.Common;
using Xamarin.Forms;

[assembly: Dependency(typeof(Galsarel.App.Thermostat.Helpers.DeviceUtils))]

namespace Galsarel.App.Thermostat.Helpers
{
    public class DeviceUtils : IDeviceUtils
    {
        public DeviceUtils()
        {
        }

        public bool Is24Hour()
        {           
            return global::Android.Text.Format.DateFormat.Is24HourFormat(global::Android.App.Application.Context);
        }
    }
}
