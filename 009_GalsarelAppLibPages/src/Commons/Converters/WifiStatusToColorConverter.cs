/*
 * Maps a Wi-Fi status string to a display color for bindings: red for exactly "WEP", white for
 * anything else.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Commons.Converters
{
    public class WifiStatusToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-string value fails this test and falls through to white.
            if (value is string)
            {
                return value.Equals("WEP") ? Color.Red : Color.White;
            }

            return Color.White;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Color.White;
        }
    }
}
