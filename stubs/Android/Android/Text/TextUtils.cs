// Stand-in for Mono.Android's Android.Text.TextUtils and Android.Text.Format.DateFormat: string
// helpers, and the 12/24-hour setting, which follows this process's culture.
using System.Globalization;
using System.Text.RegularExpressions;

namespace Android.Text
{
    public static class TextUtils
    {
        public static bool IsEmpty(string str) => string.IsNullOrEmpty(str);

        public static string[] Split(string text, string expression) => text.Length == 0 ? new string[0] : Regex.Split(text, expression);
    }
}

namespace Android.Text.Format
{
    public static class DateFormat
    {
        public static bool Is24HourFormat(Content.Context context) => CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains('H');
    }
}
