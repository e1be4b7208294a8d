/*
 * Turns the carousel base into a vertical picker 60 high, either 200 wide and centred or stretched
 * across the width. Each item is shown as a centred label whose font size follows TextSize and
 * whose height follows the picker's HeightRequest.
 */
using CarouselView.FormsPlugin.Abstractions;
using Galsarel.App.Common;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Commons.Controls
{
    public class DefaultPicker : CustomCarouselView
    {
        public static readonly BindableProperty TextSizeProperty = BindableProperty.Create("TextSize", typeof(double), typeof(DefaultPicker), (double)29, BindingMode.TwoWay);

        public double TextSize
        {
            get { return (double)GetValue(TextSizeProperty); }
            set { SetValue(TextSizeProperty, value); }
        }

        public DefaultPicker(bool autoWidth = false, string imageSource = "picker_back_1.png")
        {
            this.VerticalOptions = LayoutOptions.Center;
            this.BackgroundColor = Color.Transparent;
            this.HeightRequest = 60;

            if (!autoWidth)
            {
                this.WidthRequest = 200;
                this.HorizontalOptions = LayoutOptions.Center;
            }
            else
            {
                this.HorizontalOptions = LayoutOptions.FillAndExpand;
            }

            if (imageSource != null)
            {
                // A null imageSource leaves BackgroundImage as the base class set it.
                BackgroundImage = imageSource;
            }

            Orientation = CarouselViewOrientation.Vertical;

            // The font-size and height bindings name the picker as Source, so they track its
            // TextSize and HeightRequest. The "." binding has no Source and displays the item
            // itself from the template's context.
            ItemTemplate = new DataTemplate(() =>
            {
                LabelLibPages label = new LabelLibPages();
                label.HorizontalTextAlignment = TextAlignment.Center;
                label.VerticalTextAlignment = TextAlignment.Center;
                label.SetBinding(Label.FontSizeProperty, new Binding("TextSize", BindingMode.Default, null, null, null, this));
                label.SetBinding(Label.HeightRequestProperty, new Binding("HeightRequest", BindingMode.Default, null, null, null, this));
                label.SetBinding(LabelLibPages.TextProperty, new Binding(".", BindingMode.Default, null, null, null, null));
                return new ContentView() { Content = label };
            });
        }
    }
}
