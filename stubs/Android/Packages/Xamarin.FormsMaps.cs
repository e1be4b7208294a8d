// Stand-in for the Android part of Xamarin.Forms.Maps: Init registers the map renderer, and the
// headless platform draws no maps.
using Android.App;
using Android.OS;

namespace Xamarin
{
    public static class FormsMaps
    {
        public static void Init(Activity activity, Bundle bundle)
        {
        }
    }
}
