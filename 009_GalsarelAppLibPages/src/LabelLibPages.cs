/*
 * Default white, small, centred label style; DashboardItemView uses it for the thermostat name and
 * temperature and overrides alignment and font size there.
 */
using Xamarin.Forms;

namespace Galsarel.App.LibPages
{
    public class LabelLibPages : Label
    {
        public LabelLibPages() : base()
        {
            HorizontalOptions = LayoutOptions.Center;
            VerticalOptions = LayoutOptions.CenterAndExpand;
            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            TextColor = Color.White;
            HorizontalTextAlignment = TextAlignment.Center;
        }
    }
}
