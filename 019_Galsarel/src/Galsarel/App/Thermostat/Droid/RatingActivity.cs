/*
 * Uses the SplashTheme style and keeps no history entry. Once it has been paused, any later resume
 * starts MainActivity instead of leaving the user on this screen.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Xamarin.Forms.Platform.Android;

namespace Galsarel.App.Thermostat.Droid
{
    [Activity(Theme = "@style/SplashTheme", NoHistory = true)]
    public class RatingActivity : FormsAppCompatActivity
    {
        private bool _isInBackground = false;

        protected override void OnCreate(Bundle savedInstanceState)
        {

            base.OnCreate(savedInstanceState);



        }

        protected override void OnPause()
        {

            base.OnPause();

            _isInBackground = true;

        }

        protected override void OnResume()
        {
            base.OnResume();

            // The flag starts false and is never reset. The first resume after OnCreate does
            // nothing, but every resume after a pause launches MainActivity.
            if(_isInBackground)
            {
                this.StartActivity(new Intent(Application.Context, typeof(it.calravia.thermostat.MainActivity)));
            }
        }

    }
}
