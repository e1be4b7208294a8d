/*
 * Picks the checkbox image for a bound bool: only true gives the ticked image, and false, null or
 * any other value gives the empty box.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Commons.Converters
{
    /// <summary>
    /// A ticked box for true, an empty one for false.
    /// </summary>
    public class BoolToCheckboxSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ImageSource.FromFile(value is bool b && b ? "checkbox_on.png" : "checkbox_off.png");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: writing back throws.
            throw new NotSupportedException();
        }
    }
}
