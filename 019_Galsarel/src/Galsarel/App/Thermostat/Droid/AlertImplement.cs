/*
 * Registered with Xamarin.Forms' DependencyService, shows the app's IAlert messages as Android
 * toasts. The toasts are built on the application context, so they need no activity at hand.
 */
using Android.Widget;
using Galsarel.App.Common.Helpers;
using Xamarin.Forms;

[assembly: Dependency(typeof(Galsarel.App.Thermostat.Droid.AlertImplement))]

namespace Galsarel.App.Thermostat.Droid
{
    /// <summary>
    /// IAlert as Android toasts.
    /// </summary>
    public class AlertImplement : IAlert
    {
        public void LongAlert(string message)
        {
            Toast.MakeText(Android.App.Application.Context, message, ToastLength.Long).Show();
        }

        public void ShortAlert(string message)
        {
            Toast.MakeText(Android.App.Application.Context, message, ToastLength.Short).Show();
        }
    }
}
