using System;
using System.Globalization;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Commons.Converters
{
    /// <summary>
    /// The bar between two slots reaches above them by the hour label's line (20).
    /// </summary>
    public class TimeslotBarHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is double height ? height + 20 : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
