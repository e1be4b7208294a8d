using System;
using System.Globalization;
using Galsarel.App.LibPages.Settings.ViewModels;
using Galsarel.App.LibPages.Settings.Views;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Commons.Converters
{
    /// <summary>
    /// Shows the calibration grid (the parameter) that matches the status: off before, in progress, on when done.
    /// </summary>
    public class CalibrationStatusToVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is CalibrationStatus status && parameter is CalibrationGrids grid && (int)status == (int)grid;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
