// Stand-in for Mono.Android's Android.Graphics colours, typefaces and drawables. Nothing is drawn on
// this device: they only carry what they were made from.
namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;

        Color(int argb)
        {
            this.argb = argb;
        }

        public static Color Transparent => new Color(0);

        public static Color White => Argb(255, 255, 255, 255);

        public static Color Argb(int alpha, int red, int green, int blue) => new Color(alpha << 24 | red << 16 | green << 8 | blue);
    }

    public enum TypefaceStyle
    {
        Bold = 1
    }

    public sealed class Typeface : Java.Lang.Object
    {
        Typeface(string path)
        {
            Path = path;
        }

        internal string Path { get; }

        public static Typeface CreateFromAsset(Content.Res.AssetManager mgr, string path) => new Typeface(path);
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
        }
    }
}
