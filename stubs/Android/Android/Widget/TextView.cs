// Stand-in for Mono.Android's Android.Widget text views and layouts; nothing is drawn, they keep their
// text and its settings.
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; }

        public GravityFlags Gravity { get; set; }

        public float TextSize { get; set; }

        public Java.Util.Locale TextLocale { get; set; }

        public void SetTextSize(ComplexUnitType unit, float size) => TextSize = size;

        public void SetSingleLine()
        {
        }

        public void SetTextColor(Color color)
        {
        }

        public void SetTypeface(Typeface tf, TypefaceStyle style)
        {
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public void SetGravity(GravityFlags gravity)
        {
        }
    }
}
