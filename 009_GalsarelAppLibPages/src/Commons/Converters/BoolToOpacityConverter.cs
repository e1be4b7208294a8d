/*
 * Maps true to full opacity and everything else to 0.5; back again, only exactly 1.0 gives true,
 * so 0.5 and 0.8 both give false.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Commons.Converters
{
    /// <summary>
    /// A disabled control (false) is shown faded.
    /// </summary>
    public class BoolToOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? 1.0 : 0.5;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is double d && d == 1.0;
        }
    }
}
