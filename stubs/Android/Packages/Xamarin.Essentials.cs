// Stand-in for the Android part of Xamarin.Essentials: Platform, which knows the app's context.
using Android.App;
using Android.Content;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Context AppContext => Application.Context;

        // Essentials follows the activity's lifecycle from here; its calls used here need nothing more.
        public static void Init(Activity activity, Bundle bundle)
        {
        }
    }
}
