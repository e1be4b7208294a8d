/*
 * Full-size, semi-transparent overlay shown for a disconnected state. It stacks a close button, an
 * image and a localized message in three rows. Clicking the close button raises CloseClicked.
 * CurrentGatewayId is only stored here and never read by this view.
 */
using System;
using Galsarel.App.Common;
using Galsarel.App.LibPages.Localization;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Commons.Controls.Views
{
    public class DisconnectedView : Grid
    {
        #region private members

        private Label _lblMessage;
        private Image _imageDisconnected;
        private DefaultButton _btnClose;

        #endregion

        #region Properties

        /// <summary>
        /// Held for callers; nothing in this class uses it.
        /// </summary>
        public int CurrentGatewayId
        {
            get;
            set;
        }

        #endregion

        public event EventHandler CloseClicked;

        /// <summary>
        /// CreateControls must run before SetLayout and before the click handler is attached,
        /// because both use the fields it assigns.
        /// </summary>
        public DisconnectedView()
        {
            CreateControls();
            SetLayout();

            _btnClose.Clicked += (s, e) =>
            {
                // Raised with null event args, so subscribers should not read them.
                CloseClicked?.Invoke(this, null);
            };

        }


        void CreateControls()
        {
            _lblMessage = new Label() { Text = AppResources.DISCONNECTED_DESCRIPTION, TextColor = Color.White, FontSize = 19, VerticalOptions = LayoutOptions.Fill, VerticalTextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.Fill, HorizontalTextAlignment = TextAlignment.Center, Margin = new Thickness(60, 0, 60, 0) };
            _imageDisconnected = new Image() { HeightRequest = 50, WidthRequest = 50, Margin=new Thickness(20), VerticalOptions = LayoutOptions.End, HorizontalOptions = LayoutOptions.Center, Source = ImageSource.FromFile("disconnectedSpinner.png") };
            _btnClose = new DefaultButton(ImageOrientation.IconOnTop) { Padding = new Thickness(15, 14, 15, 15), WidthRequest = 18, HeightRequest = 18, BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.End, Source = "disconnectClose.png" };

        }

        void SetLayout()
        {
            // A 50-unit row for the close button, a 202-unit row with the image aligned to its
            // bottom, and the remaining height for the message.
            RowDefinitions.Add(new RowDefinition() { Height = new GridLength(50) });
            RowDefinitions.Add(new RowDefinition() { Height = new GridLength(202) });
            RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            Children.Add(_btnClose, 0, 0);
            Children.Add(_imageDisconnected, 0, 1);
            Children.Add(_lblMessage, 0, 2);

            // Black with alpha 180 of 255, about 70% opaque, so the page behind stays faintly
            // visible.
            BackgroundColor = Color.FromRgba(0, 0, 0, 180);

        }

    }
}
