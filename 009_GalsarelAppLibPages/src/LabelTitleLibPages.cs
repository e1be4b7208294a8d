/*
 * Large white title label with no bold or italic, centred and expanding on both axes so it takes
 * the free space around it.
 */
using Xamarin.Forms;

namespace Galsarel.App.LibPages
{
    public class LabelTitleLibPages : Label
    {
        public LabelTitleLibPages():base()
        {
            FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
            FontAttributes = FontAttributes.None;
            TextColor = Color.White;
            VerticalOptions = LayoutOptions.CenterAndExpand;
            HorizontalOptions = LayoutOptions.CenterAndExpand;
            HorizontalTextAlignment = TextAlignment.Center;
        }
    }
}
