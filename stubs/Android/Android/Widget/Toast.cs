// Stand-in for Mono.Android's Android.Widget.Toast: a toast shown on this device is kept, in order, in
// Shown, where a run or a test reads it.
using System.Collections.Generic;
using Android.Content;

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        public static readonly List<string> Shown = new List<string>();

        string text;

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };

        public void Show()
        {
            lock (Shown)
            {
                Shown.Add(text);
            }
        }
    }
}
