/*
 * Builds the page shown once third-party access is connected. A confirmation image, a bold
 * connected message, the user's email and a next button sit over a full-screen background. The
 * email and the button's command are bound by name to LoggedUserEmail and SuccessFederationCommand
 * on the binding context. Params forwards incoming page parameters to that context, which must be
 * a FederationSuccessViewModel.
 */
using Galsarel.App.Common;
using Galsarel.App.LibPages.Commons.Infrastructure;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Federation.Views
{
    public class FederationSuccessView : ViewBase
    {
        public FederationSuccessView()
        {
            Title = Localization.AppResources.THIRD_PARTIES_ACCESS;

            // Hides the navigation bar's back button on this page.
            NavigationPage.SetHasBackButton(this, false);

            var warningImage = new Xamarin.Forms.Image
            {
                Source = Xamarin.Forms.ImageSource.FromFile("img_confirm.png"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            var welcomeLabel = new LabelLibPages
            {
                Text = Localization.AppResources.YOUR_ACCOUNT_IS_CONNECTED,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };

            var plantEmailLabel = new LabelLibPages
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold
            };
            // The text comes from the context's LoggedUserEmail; if the context has no such
            // property, the label stays empty.
            plantEmailLabel.SetBinding(Label.TextProperty, "LoggedUserEmail");

            var nextButton = new Commons.Controls.DefaultButton(ImageOrientation.RightAlignedText)
            {
                Source = "confirm.png",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End
            };
            // Bound by name, so the button does nothing if the context lacks
            // SuccessFederationCommand.
            nextButton.SetBinding(Commons.Controls.DefaultButton.ClickCommandProperty, "SuccessFederationCommand");

            var background = new Xamarin.Forms.Image
            {
                Source = "background.png",
                Aspect = Aspect.Fill
            };

            var successImageGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                },
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    {warningImage, 0, 0 }
                }
            };

            var successLabelsGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto}
                },
                Children =
                {
                    {welcomeLabel,0,0 },
                    {plantEmailLabel,0,1 }
                },
                Padding = new Thickness(16, 32, 16, 0),
                VerticalOptions = LayoutOptions.Start
            };

            // Three equal star rows split the height left after the 15/15/15/35 margin into thirds
            // for the image, the labels and the button. For example, 600 units left gives 200 per
            // row.
            var contentGrid = new Grid
            {
                Margin = new Thickness(15, 15, 15, 35),
                RowDefinitions =
                {
                    new RowDefinition{ Height = GridLength.Star},
                    new RowDefinition{ Height = GridLength.Star},
                    new RowDefinition{ Height = GridLength.Star},
                },
                Children =
                {
                       {successImageGrid,0,0 },
                       {successLabelsGrid,0,1 },
                       {nextButton,0,2 },
                }
            };

            // Both children share the single cell of an undivided grid; the background is added
            // first, so it is drawn beneath the content.
            Content = new Grid
            {
                Children =
                {
                    background,
                    contentGrid
                }
            };
        }

        /// <summary>
        /// Reading returns null. Assigning casts BindingContext to FederationSuccessViewModel, so
        /// the context must already be that type; a null or different context throws.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, object> Params
        {
            get { return null; }
            set { ((Federation.ViewModels.FederationSuccessViewModel)BindingContext).Params = value; }
        }
    }
}
