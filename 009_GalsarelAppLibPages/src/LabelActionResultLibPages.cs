/*
 * Small, vertically centred label with a fixed hex text colour that fills its row horizontally and
 * starts with empty text until a result is assigned.
 */
using Xamarin.Forms;

namespace Galsarel.App.LibPages
{
    /// <summary>
    /// Label that contains the result of an action
    /// </summary>
    public class LabelActionResultLibPages : Label
    {
        public LabelActionResultLibPages() : base()
        {
            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            VerticalTextAlignment = TextAlignment.Center;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.Center;
            Text = "";
            TextColor = Color.FromHex("ED5A26"); 
        }
    }
}
