/*
 * Builds a full-screen notice page with a logo, a localized message, a tappable store image and a
 * back button, all stacked over a stretched background image. The constructor resolves the view
 * model, makes it the binding context and builds the whole layout in code. None of the shown
 * controls bind to the view model. Tapping the store image opens a store page chosen by platform.
 * The back button asks the platform service to hide the page, with a busy flag that ignores
 * repeated taps.
 */
using Galsarel.App.Common;
using Galsarel.App.LibPages.Commons.Infrastructure;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.ViewModel;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Galsarel.App.LibPages.Commons.Controls.PopUps
{
    public class NewVersionInfoView : ViewBase
    {
        NewVersionInfoViewModel _vm;
        Grid _portalGrid;

        public NewVersionInfoView()
        {
            // The view model is resolved through Bootstrapper rather than constructed here, and
            // that same instance becomes the binding context.
            this._vm = Bootstrapper.InstanceOf<NewVersionInfoViewModel>();
            BindingContext = _vm;

            var logo = new Image
            {
                HeightRequest = 60,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Source = ImageSource.FromFile("ic_icon.png")
            };

            var header = new Grid
            {
                Padding = new Thickness(24, 24, 24, 0),
                VerticalOptions = LayoutOptions.StartAndExpand,
                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Auto},
                }
            };
            // Children.Add(view, left, top) places the logo at column 0, row 0 of the single
            // auto-height row.
            header.Children.Add(logo, 0, 0);

            var logoStore = new Image
            {
                HeightRequest = 80,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Source = "zennedex_ic_google_play.png"
            };
            // This constructor form calls GoToStore with the tapped view and the command parameter
            // on each tap.
            logoStore.GestureRecognizers.Add(new TapGestureRecognizer(GoToStore));

            var header2 = new Grid
            {
                Padding = new Thickness(24, 24, 24, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Auto},
                }
            };
            header2.Children.Add(logoStore, 0, 0);

            var stack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical,
                Children = {
                                 new LabelLibPages
                                 {
                                    // The null fallback makes a missing resource show an empty
                                    // label rather than a null text.
                                    Text = AppResources.COMMISSIONING_WRONG_APP ?? "",
                                    HorizontalTextAlignment = TextAlignment.Start
                                 }
                             }
            };

            var text = new Grid
            {
                Padding = new Thickness(24, 24, 24, 0),
                VerticalOptions = LayoutOptions.StartAndExpand,
                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Auto}
                }
            };
            text.Children.Add(stack, 0, 0);

            var cmdBack = new DefaultButton(ImageOrientation.Left)
            {
                Source = "img_06.png",
                HorizontalOptions = LayoutOptions.Start,
            };
            cmdBack.Clicked += cmdBack_Clicked;

            // The two equal star columns give the back button, placed only in column 0, the left
            // half of the row. End pins the row to the bottom of its cell.
            var rowGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                ColumnDefinitions =
                            {
                                new ColumnDefinition {Width = GridLength.Star},
                                new ColumnDefinition {Width = GridLength.Star}
                            }
            };
            rowGrid.Children.Add(cmdBack, 0, 0);

            // The four star rows split the available height equally, so each section gets a
            // quarter.
            var portalGrid = new Grid
            {
                Margin = new Thickness(15, Device.OnPlatform<int>(20, 0, 0), 15, 35),
                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Star},
                    new RowDefinition {Height = GridLength.Star},
                    new RowDefinition {Height = GridLength.Star},
                    new RowDefinition {Height = GridLength.Star}
                },
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Row order sets the vertical sequence: logo, message, store image, then the button
            // row.
            portalGrid.Children.Add(header, 0, 0);
            portalGrid.Children.Add(text, 0, 1);
            portalGrid.Children.Add(header2, 0, 2);
            portalGrid.Children.Add(rowGrid, 0, 3);

            var back = new Image()
            {
                Source = ImageSource.FromFile("background.png"),
                Aspect = Aspect.Fill
            };

            // Both children use the proportional rectangle (0,0,1,1) with AbsoluteLayoutFlags.All,
            // so each covers the whole layout. The background is added first, so it draws beneath
            // the scroll view. The scroll view lets the grid scroll when it is taller than the
            // screen.
            Content = new AbsoluteLayout()
            {
                Children =
                {
                    {back,new Rectangle(0,0,1,1),AbsoluteLayoutFlags.All},
                    {new ScrollView{Content = portalGrid}, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All }
                }
            };
        }

        private void GoToStore(View arg1, object arg2)
        {
            // Platforms other than Android and iOS match no case, so the tap does nothing there.
            switch (Device.OS)
            {
                case TargetPlatform.Android:
                    // Android opens a market-scheme URI through the platform service, while iOS
                    // opens a web URL directly with Device.OpenUri.
                    DependencyService.Get<Service.INewVersionInfoService>().OpenUri("market://details?id=com.example.homeapp");
                    break;

                case TargetPlatform.iOS:
                    Device.OpenUri(new Uri("https://apps.apple.com/app/example-app/id0000000000"));
                    break;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private void cmdBack_Clicked(object sender, EventArgs e)
        {
            // The flag drops taps while a previous hide is still in progress, so the service is
            // not called twice.
            if (!IsOperationRunning)
            {
                IsOperationRunning = true;

                DependencyService.Get<Service.INewVersionInfoService>().HideNewVersionInfoPage();

                // The flag is not cleared here; clearing it is handed to
                // SetToFalseIsOperationRunning with OperationDelay.
                SetToFalseIsOperationRunning(OperationDelay);
            }
        }
    }
}
