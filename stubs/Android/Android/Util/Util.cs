// Stand-in for Mono.Android's Android.Util: the device log (written to the error stream, as logcat
// lines), display metrics, and text size units.
namespace Android.Util
{
    public enum ComplexUnitType
    {
        Sp = 2
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; }
    }

    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            var line = "D/" + tag + ": " + msg;
            System.Console.Error.WriteLine(line);
            return line.Length;
        }
    }
}
