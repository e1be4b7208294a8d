/*
 * Registered with Xamarin.Forms' DependencyService, hides the soft keyboard for the window of the
 * view that has the focus in the current activity, then takes the focus off that view.
 */
using Android.App;
using Android.Content;
using Android.Views.InputMethods;
using Galsarel.App.Common.Helpers;
using Plugin.CurrentActivity;
using Xamarin.Forms;

[assembly: Dependency(typeof(Galsarel.App.Thermostat.Droid.KeyboardHelperImplement))]

namespace Galsarel.App.Thermostat.Droid
{
    /// <summary>
    /// Hides the soft keyboard of the view that has the focus in the current activity.
    /// </summary>
    public class KeyboardHelperImplement : IKeyboardHelper
    {
        public void HideKeyboard()
        {
            Activity activity = CrossCurrentActivity.Current.Activity;
            Android.Views.View focused = activity?.CurrentFocus;
            // Does nothing when there is no current activity, no focused view or no input method
            // manager.
            if (focused != null && activity.GetSystemService(Context.InputMethodService) is InputMethodManager inputMethodManager)
            {
                inputMethodManager.HideSoftInputFromWindow(focused.WindowToken, HideSoftInputFlags.None);
                focused.ClearFocus();
            }
        }
    }
}
