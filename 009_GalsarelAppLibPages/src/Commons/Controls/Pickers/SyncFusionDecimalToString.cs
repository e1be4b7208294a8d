using System;
using System.Globalization;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Commons.Controls.Pickers
{
    /// <summary>
    /// Shows a temperature with one decimal and the separator the temperature pickers use, e.g.
    /// "21.5" (or "21,5").
    /// </summary>
    public class SyncFusionDecimalToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is decimal temperature ? temperature.ToString("0.0", CultureInfo.CurrentUICulture) : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return decimal.Parse((string)value, CultureInfo.CurrentUICulture);
        }
    }
}
