// Stand-in for Mono.Android's Android.Views.InputMethods.InputMethodManager: the soft keyboard's service.
// This device shows no soft keyboard, so there is none to hide.
using Android.OS;

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags
    {
        None = 0
    }

    public sealed class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => false;
    }
}

namespace Android.OS
{
    public interface IBinder : Runtime.IJavaObject
    {
    }
}
