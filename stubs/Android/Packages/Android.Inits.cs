// Stand-in for the Android-side initialisation calls of packages whose portable parts are stand-ins in
// stubs/Libraries: Rg.Plugins.Popup, Syncfusion's SfPopupLayout renderer, Acr.UserDialogs. Their
// headless stand-ins need no Android platform set up, so these have nothing to do.
using Android.App;
using Android.Content;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static void Init(Context context)
        {
        }
    }
}

namespace Syncfusion.XForms.Android.PopupLayout
{
    public static class SfPopupLayoutRenderer
    {
        public static void Init()
        {
        }
    }
}

// Acr.UserDialogs.UserDialogs is the portable stand-in's class; its Android Init is an extension, in the
// global namespace so that calls naming the class in full find it.
public static class AcrUserDialogsAndroid
{
    extension(Acr.UserDialogs.UserDialogs)
    {
        public static void Init(Activity activity)
        {
        }
    }
}
