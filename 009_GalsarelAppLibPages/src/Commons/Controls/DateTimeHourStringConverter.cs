/*
 * Formats a bound DateTime as 24-hour hours and minutes for display only; e.g. 19:05 gives
 * "19:05". Anything else, null included, shows as an empty string.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Commons.Controls
{
    /// <summary>
    /// Shows a slot's start as hours and minutes, e.g. "07:30".
    /// </summary>
    public class DateTimeHourStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DateTime date ? date.ToString("HH:mm", CultureInfo.InvariantCulture) : string.Empty;
        }

        /// <summary>
        /// One-way only: a two-way binding that writes back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
