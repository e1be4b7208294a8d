using System;
using System.Globalization;
using Galsarel.App.LibPages.Localization;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Commons.Controls.ListViews
{
    /// <summary>
    /// A thermostat without a name is shown as not connected, as the programs list shows it.
    /// </summary>
    public class EmptyNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.IsNullOrEmpty(value as string) ? AppResources.NO_CONNECTION : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
