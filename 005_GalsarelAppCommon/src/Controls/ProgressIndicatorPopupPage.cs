/*
 * Shows a modal popup page that holds a circular progress bar and a message label in a dark
 * rounded frame. Callers can switch the bar between an indeterminate spinner and a four-segment
 * percentage display. SetMessage changes the text, SwitchProgressBarMode toggles the mode and
 * swaps in a centred percentage label, and UpdateProgressPercentage drives the value. Tapping the
 * background does not close the page.
 */
using Rg.Plugins.Popup.Pages;
using Syncfusion.XForms.ProgressBar;
using Xamarin.Forms;

namespace Galsarel.App.Common.Controls
{
    public class ProgressIndicatorPopupPage : PopupPage
    {
        private Label _progressBarMessageLabel;
        private SfCircularProgressBar _progressBar;
        /// <summary>
        /// Holds the percentage label, which is attached as the bar's content only in determinate
        /// mode.
        /// </summary>
        private Grid _progressUpdateGrid;

        public ProgressIndicatorPopupPage()
        {
            _progressBarMessageLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = Color.White
            };

            // Starts indeterminate, with the track and the indicator both spanning radii 0.85 to 1
            // so they draw as one ring.
            _progressBar = new SfCircularProgressBar
            {
                TrackInnerRadius = 0.85,
                IndicatorInnerRadius = 0.85,
                TrackOuterRadius = 1,
                IndicatorOuterRadius = 1,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 70,
                WidthRequest = 70,
                TrackColor = Color.DarkGray,
                ProgressColor = Color.Blue,
                IsIndeterminate = true,
                IndeterminateAnimationDuration = 1000,
            };


            var content = new Frame
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        _progressBar, _progressBarMessageLabel
                    },
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                },
                BackgroundColor = Color.Black,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                CornerRadius = 15,
                Opacity = 0.8,
            };

            _progressUpdateGrid = new Grid();

            Label label = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 13,
                WidthRequest = 35,
                TextColor = Color.White
            };
            // The label binds to the bar's Progress, so a progress of 40 shows as 40%.
            label.BindingContext = _progressBar;
            Binding binding = new Binding
            {
                Path = "Progress",
                StringFormat = "{0}%"
            };
            label.SetBinding(Label.TextProperty, binding);
            _progressUpdateGrid.Children.Add(label);

            CloseWhenBackgroundIsClicked = false;
            Opacity = 0.8;
            Padding = new Thickness(20, 0);
            Content = content;
        }

        /// <summary>
        /// Builds nothing and sets no fields, so the bar, the message label and the grid stay null.
        /// The null checks in SetMessage, SwitchProgressBarMode and UpdateProgressPercentage cover
        /// that case.
        /// </summary>
        public ProgressIndicatorPopupPage(System.IntPtr argument)
        {
        }

        public bool IsIndeterminate
        {
            get { return _progressBar.IsIndeterminate; }
        }

        public void SetMessage(string message)
        {
            if (_progressBarMessageLabel != null)
                _progressBarMessageLabel.Text = message;
        }

        public void SwitchProgressBarMode(bool indeterminate)
        {
            if (_progressBar != null)
            {
                _progressBar.IsIndeterminate = indeterminate;
                _progressBar.ShowProgressValue = !indeterminate;
                // Determinate mode shows the percentage label inside the ring and splits the track
                // into four segments. Indeterminate mode removes both the content and the
                // segments.
                _progressBar.Content = indeterminate ? null : _progressUpdateGrid;
                _progressBar.SegmentCount = indeterminate ? 0 : 4;
            }
        }


        public void UpdateProgressPercentage(int percentage)
        {
            // Animates to the new value with linear easing over a duration of 1, and the bound
            // label follows Progress.
            if (_progressBar != null)
                _progressBar.SetProgress(percentage, 1, Easing.Linear);
        }
    }
}
