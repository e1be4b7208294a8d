/*
 * Entry renderer that, after every property change, allows long-press on the text box only while
 * it has focus and resets its text size to 13 sp.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics.Drawables;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Galsarel.App.Thermostat.Droid
{
    public class CustomEntryRenderer : EntryRenderer
    {
        public CustomEntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            base.OnElementPropertyChanged(sender, e);
            Control.LongClickable = Control.IsFocused;
            Control.SetTextSize(Android.Util.ComplexUnitType.Sp, 13f);

        }
    }
}
