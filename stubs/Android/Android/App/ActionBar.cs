// Stand-in for Mono.Android's Android.App.ActionBar, the activity's title bar. Nothing is drawn on
// this device, so what the app sets on it changes nothing that can be seen.
using Android.Graphics.Drawables;
using Android.Views;

namespace Android.App
{
    public class ActionBar : Java.Lang.Object
    {
        internal ActionBar()
        {
        }

        public void SetCustomView(View view, LayoutParams layoutParams)
        {
        }

        public void SetDisplayShowCustomEnabled(bool showCustom)
        {
        }

        public void SetHomeButtonEnabled(bool enabled)
        {
        }

        public void SetIcon(Drawable icon)
        {
        }

        public void SetIcon(int resId)
        {
        }

        public class LayoutParams : Java.Lang.Object
        {
            public LayoutParams(int width, int height)
            {
            }
        }
    }
}
