using Android.Util;
using Android.Views;
using Android.Widget;
using Galsarel.App.Common.Helpers;
using Xamarin.Forms;

[assembly: Dependency(typeof(Galsarel.App.Thermostat.Droid.LabelAutoHeightImplement))]

namespace Galsarel.App.Thermostat.Droid
{
    /// <summary>
    /// The height of a label's text wrapped at the given width, measured by an Android TextView at the
    /// text size in sp and converted back to Forms units.
    /// </summary>
    public class LabelAutoHeightImplement : ILabelAutoHeight
    {
        public double GetHeight(string text, double width, int fontSize, bool hasExtraTopMargin = false, bool usedInConfirmationView = false)
        {
            DisplayMetrics metrics = Android.App.Application.Context.Resources.DisplayMetrics;
            TextView textView = new TextView(Android.App.Application.Context) { Text = text };
            textView.SetTextSize(ComplexUnitType.Sp, fontSize);
            textView.Measure(Android.Views.View.MeasureSpec.MakeMeasureSpec((int)(width * metrics.Density), MeasureSpecMode.AtMost),
                Android.Views.View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified));

            return textView.MeasuredHeight / metrics.Density;
        }
    }
}
