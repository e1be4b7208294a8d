/*
 * The same white, centred style as LabelLibPages but with the Micro named font size, for secondary
 * text.
 */
using Xamarin.Forms;

namespace Galsarel.App.LibPages
{
    public class LabelSmallLibPages : Label
    {
        public LabelSmallLibPages() : base()
        {
            HorizontalOptions = LayoutOptions.Center;
            VerticalOptions = LayoutOptions.CenterAndExpand;
            FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));
            TextColor = Color.White;
            HorizontalTextAlignment = TextAlignment.Center;
        }
    }
}
