/*
 * Inverts a bool in both binding directions; anything that is not true, null and non-bool values
 * included, becomes true.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Commons.Controls
{
    /// <summary>
    /// Turns a bool into its opposite, both ways.
    /// </summary>
    public class NegationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // E.g. false gives true, and so does a string.
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }
}
