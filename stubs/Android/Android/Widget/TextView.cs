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

        // Lays the text out in the device's one font, whose characters are half the text size wide and
        // whose lines are 1.2 text sizes high, breaking lines between words (within a word that is
        // longer than a line). The height is in pixels.
        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
            float size = TextSize * Display.Density;
            int perLine = System.Math.Max(1, (int)(MeasureSpec.GetSize(widthMeasureSpec) / (size / 2)));
            int lines = 0;
            foreach (string paragraph in (Text ?? "").Split('\n'))
            {
                int column = 0;
                lines++;
                foreach (string word in paragraph.Split(' '))
                {
                    column += (column > 0 ? 1 : 0) + word.Length;
                    if (column > perLine && column > word.Length)
                    {
                        lines++;
                        column = word.Length;
                    }
                    for (; column > perLine; column -= perLine)
                    {
                        lines++;
                    }
                }
            }
            MeasuredHeight = (int)System.Math.Ceiling(lines * size * 1.2f);
        }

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
