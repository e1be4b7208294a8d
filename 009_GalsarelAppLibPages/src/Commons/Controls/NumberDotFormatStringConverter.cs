/*
 * Formats float and double values as invariant-culture text and passes every other value back
 * unchanged. ConvertBack throws, so the converter only suits one-way bindings.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Commons.Controls
{
    public class NumberDotFormatStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                if (value is float
                    || value is double)
                {
                    // The format "0.#" keeps at most one decimal and always uses a dot, so 3.14
                    // gives "3.1" and 2.0 gives "2".
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.#}", value);
                }
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
