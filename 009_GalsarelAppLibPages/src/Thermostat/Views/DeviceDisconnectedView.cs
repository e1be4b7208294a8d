/*
 * Builds a page for a thermostat that cannot be reached. It shows a bold message, a failure badge
 * image and a reconnect button, stacked in a three-row grid. That grid sits inside a scroll view
 * layered over a full-screen background image. The button's click command is bound by the name
 * TryConnectCommand, and this page never sets a binding context. The command therefore works only
 * once something assigns a context that exposes that property.
 */
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Infrastructure;
using Galsarel.App.LibPages.Localization;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Thermostat.Views
{
    public class DeviceDisconnectedView : ViewBase
    {
        public DeviceDisconnectedView()
        {
            Title = AppResources.THERMOSTAT_DISCONNECTED;

            // Star heights split the grid's height 1:2:2, so the message gets one fifth and the
            // badge and the button get two fifths each.
            var layoutGrid = new Grid
            {
                BackgroundColor = BelsavoColor.Gray80,
                Padding = 36.0,
                VerticalOptions = new LayoutOptions(LayoutAlignment.Center, false),
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(2, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(2, GridUnitType.Star) }
                }
            };

            var labelText = new LabelLibPages
            {
                Text = AppResources.ResourceManager.GetString("UNABLE_TO_CONNECT_TO_DEVICE"),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
            };

            Image koImage = new Image
            {
                Source = "img_ko_badge_white.png",
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, false)
            };

            var button = new DefaultButton(Common.ImageOrientation.Left)
            {
                Text = AppResources.ResourceManager.GetString("RECONNECT"),
                BackgroundColor = BelsavoColor.Gray60,
                VerticalOptions = new LayoutOptions(LayoutAlignment.End, false)
            };
            // The binding resolves against whatever BindingContext this page inherits or is given;
            // if it has no TryConnectCommand, the button does nothing.
            button.SetBinding(DefaultButton.ClickCommandProperty, new Binding("TryConnectCommand"));

            // Grid.Children.Add takes column then row, so all three elements share column 0 and
            // take rows 0, 1 and 2.
            layoutGrid.Children.Add(labelText, 0, 0);
            layoutGrid.Children.Add(koImage, 0, 1);
            layoutGrid.Children.Add(button, 0, 2);

            var scrollView = new ScrollView
            {
                Content = layoutGrid
            };

            var background = new Image { Source = ImageSource.FromFile("background.png"), Aspect = Aspect.AspectFill };

            // The proportional rectangle (0,0,1,1) with AbsoluteLayoutFlags.All stretches both
            // children over the whole layout. The background is listed first so it is drawn
            // beneath the scroll view.
            Content = new AbsoluteLayout
            {
                Children =
                {
                    { background, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All },
                    { scrollView, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All }
                }
            };
        }
    }
}
