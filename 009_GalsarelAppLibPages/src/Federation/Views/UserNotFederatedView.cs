/*
 * Builds the page shown when the user has no federation. A connection image, a small centred info
 * message and a next button bound by name to NextCommand sit over a full-screen background. The
 * view sets its own binding context from Bootstrapper.InstanceOf and has no Params property.
 */
using Galsarel.App.Common;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Infrastructure;
using Galsarel.App.LibPages.Federation.ViewModels;
using Galsarel.App.LibPages.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Constants = Galsarel.App.Common.Thermostat.Constants;

namespace Galsarel.App.LibPages.Federation.Views
{
    public class UserNotFederatedView : ViewBase

    {
        public UserNotFederatedView()
        {
            // The context is a UserNotFederatedViewModel from Bootstrapper; the NextCommand
            // binding below resolves against it.
            BindingContext = Bootstrapper.InstanceOf<UserNotFederatedViewModel>();

            Title = Localization.AppResources.THIRD_PARTIES_ACCESS;

            var connetcionImage = new Xamarin.Forms.Image
            {
                Source = Xamarin.Forms.ImageSource.FromFile("connection.png"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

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
                    {connetcionImage, 0, 0 }
                }
            };

            // Uses the platform's Small named size for Label; CenterAndExpand lets the label take
            // spare space and centre itself in it.
            var infoLabel = new LabelLibPages
            {
                Text = Localization.AppResources.THIRD_PARTIES_USER_NOT_FEDERATED_INFO,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center
            };

            var successLabelsGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Auto}
                },
                Children =
                {
                    {infoLabel,0,0 }
                },
                Padding = new Thickness(16, 32, 16, 0),
                VerticalOptions = LayoutOptions.Start

            };


            // AutomationId cmdNext lets UI tests find the button. Its 35-unit bottom margin
            // supplies the bottom spacing, since this page's content grid has a bottom margin of
            // 0.
            var nextButton = new Commons.Controls.DefaultButton(ImageOrientation.RightAlignedText)
            {
                AutomationId = "cmdNext",
                Source = "img_07.png",
                FullSize = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0,0,0,35)
            };
            nextButton.SetBinding(Commons.Controls.DefaultButton.ClickCommandProperty, "NextCommand");

            // Rows weighted 1:3:1 give the info text three fifths of the height left after the
            // 15/15/15/0 margin.
            var contentGrid = new Grid
            {
                Margin = new Thickness(15, 15, 15, 0),
                RowDefinitions =
                {
                    new RowDefinition{ Height = GridLength.Star},
                    new RowDefinition{ Height = new GridLength(3, GridUnitType.Star)},
                    new RowDefinition{ Height = GridLength.Star},
                },
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                       {successImageGrid,0,0 },
                       {successLabelsGrid,0,1 },
                       {nextButton,0,2 },
                }
            };

            // Only the content grid is inside the ScrollView, so the content can scroll while the
            // background image stays fixed behind it.
            Content = new Grid
            {
                Children =
                {
                    background,
                    new ScrollView
                    {
                        Content = contentGrid
                    }
                }
            };
        }
    }
}
