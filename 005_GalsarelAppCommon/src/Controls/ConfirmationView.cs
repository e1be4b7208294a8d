/*
 * Builds a self-closing notice popup with a success or error image above a bold white message on a
 * dark translucent grid. The popup is sized to fit the message. All the work happens in the
 * constructor: it displays the popup at once, and a one-shot timer closes it, so creating an
 * instance is what shows it.
 */
using System;
using Galsarel.App.Common.Helpers;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms;

namespace Galsarel.App.Common.Controls
{
    public class ConfirmationView : SfPopupLayout
    {
        private const string PopupOkImage = "PopupOk.png";
        private const string PopupErroImage = "PopupError.png";
        private const int PopupWidth = 180;
        private const int ImageSize = 70;
        private const int MessageFontHeight = 14;

        private readonly ILabelAutoHeight _getHeightHelper;

        public ConfirmationView(bool success, string message, double timespan = 3000)
        {
            // Needs a registered ILabelAutoHeight implementation, because its GetHeight is called
            // below to size the popup.
            _getHeightHelper = DependencyService.Get<ILabelAutoHeight>();
            var image = new Image
            {
                Margin = new Thickness(0, 20, 0, 20),
                Source = ImageSource.FromFile(success ? PopupOkImage : PopupErroImage),
                HeightRequest = ImageSize,
                WidthRequest = ImageSize,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            var messageLabel = new Label
            {
                Text = message,
                TextColor = Color.White,
                FontSize = MessageFontHeight,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 5)
            };

            var grid = new Grid
            {
                BackgroundColor = Color.Black,
                Opacity = 0.8,
                Margin = 0,
                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto}
                }
            };

            grid.Children.Add(image, 0, 0);
            grid.Children.Add(messageLabel, 0, 1);

            // The template returns the same grid instance each time it is invoked.
            DataTemplate dt = new DataTemplate(() => grid);

            PopupView.ContentTemplate = dt;
            PopupView.ShowFooter = false;
            PopupView.ShowHeader = false;
            PopupView.HeightRequest = 140;
            PopupView.WidthRequest = PopupWidth;
            PopupView.BackgroundColor = Color.Transparent;

            // Corner radius is 10 on iOS and 30 on every other platform.
            PopupView.PopupStyle = new PopupStyle
            {
                CornerRadius = Device.RuntimePlatform == "iOS" ? 10 : 30,
                BorderThickness = 0
            };
            // Final height is 80, plus the image's 20 top and 20 bottom margins, plus the message
            // height measured at width 180 and font 14, plus the label's 5 bottom margin. A
            // message measured at 34 gives 80+20+20+34+5 = 159. This replaces the 140 set earlier.
            PopupView.HeightRequest = 80 + image.Margin.Top + image.Margin.Bottom +
                                      _getHeightHelper.GetHeight(message, PopupWidth, MessageFontHeight, false, true) +
                                      messageLabel.Margin.Bottom;
            Show(false);
            // The callback returns false, so the timer fires only once and closes the popup after
            // timespan milliseconds, which is 3000 by default.
            Device.StartTimer(TimeSpan.FromMilliseconds(timespan), () =>
            {
                IsOpen = false;
                return false;
            });
        }
    }
}
