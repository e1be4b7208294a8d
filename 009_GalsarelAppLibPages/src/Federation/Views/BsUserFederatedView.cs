/*
 * Shows the page for a user whose account is already federated: a confirmation icon, the logged-in
 * email bound from the view model, a link to the connected applications and an explanatory text,
 * all over a full-screen background image. The constructor resolves BsUserFederatedViewModel,
 * stores it in _viewModel and makes it the BindingContext. The disconnect button's Clicked handler
 * is attached in OnAppearing and detached in OnDisappearing, so it is wired only while the page is
 * on screen. A click asks for confirmation in a popup and runs the view model's
 * DeleteFederationCommand only when the popup returns true, with IsOperationRunning blocking
 * overlapping clicks.
 */
using System.Collections.Generic;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Controls.PopUps;
using Galsarel.App.LibPages.Commons.Infrastructure;
using Galsarel.App.LibPages.Federation.ViewModels;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.ViewModel;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Federation.Views
{
    public class BsUserFederatedView : ViewBase
    {
        /// <summary>
        /// Kept in a field, unlike in the link handler, which reads BindingContext, so that
        /// DeleteFederationCommand can reach it after construction.
        /// </summary>
        private BsUserFederatedViewModel _viewModel;
        /// <summary>
        /// Held in a field because its Clicked handler is attached and detached outside the
        /// constructor.
        /// </summary>
        private DefaultButton _btnDeleteFederation;

        public BsUserFederatedView()
        {
            BindingContext = _viewModel = Bootstrapper.InstanceOf<BsUserFederatedViewModel>();

            Title = AppResources.THIRD_PARTIES_ACCESS;

            var checkImg = new Image
            {
                Source = ImageSource.FromFile("img_confirm.png"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            var lblConnected = new LabelLibPages
            {
                Text = AppResources.YOUR_ACCOUNT_IS_CONNECTED,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };

            var lblMail = new LabelLibPages
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold
            };
            // The label has no text of its own and shows whatever LoggedUserEmail holds on the
            // view model.
            lblMail.SetBinding(Label.TextProperty, new Binding(nameof(_viewModel.LoggedUserEmail)));


            var lblConnectedApps = new LabelLinkLibPages
            {
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                Text = AppResources.CONNECTED_APPLICATIONS_LINK_TEXT,
                TextColor = Color.White
            };
            // Casting BindingContext with as and using ?. means the link does nothing if the
            // context is not a BsUserFederatedViewModel.
            lblConnectedApps.LinkClicked += (sender, args) =>
            {
                (BindingContext as BsUserFederatedViewModel)?.ConnectedApplicationsCommand.Execute(this);
            };

            // Three localized paragraphs joined with two newlines between each, which leaves a
            // blank line between paragraphs.
            LabelLibPages labelTermCond = new LabelLibPages
            {
                Text = $"{AppResources.TERMS_AND_COND_FED_INFO1}{System.Environment.NewLine}{System.Environment.NewLine}{AppResources.TERMS_AND_COND_FED_INFO2}{System.Environment.NewLine}{System.Environment.NewLine}{AppResources.TERMS_AND_COND_FED_INFO3}",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Start,
            };

            _btnDeleteFederation = new DefaultButton(Galsarel.App.Common.ImageOrientation.Left)
            {
                BackgroundColor = Color.FromRgba(216, 58, 66, 191),
                Text = AppResources.DISCONNECT.ToUpper(),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(DefaultButton))
            };

            var image = new Image
            {
                Source = ImageSource.FromFile("background.png"),
                Aspect = Aspect.AspectFill
            };

            // No rows or columns are defined, so the image and the scroll view added below share
            // one cell and overlap; the image, added first, is drawn behind.
            var gridPrincipal = new Grid();

            var grid1 = new Grid()
            {
                RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition { Height = GridLength.Auto },
                },
                VerticalOptions = LayoutOptions.Center,
            };

            grid1.Children.Add(checkImg, 0, 0);

            var grid = new Grid()
            {
                RowDefinitions = new RowDefinitionCollection() {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                },
                Padding = new Thickness(16, 0, 16, 0),
                VerticalOptions = LayoutOptions.Center,
            };

            grid.Children.Add(lblConnected, 0, 0);
            grid.Children.Add(lblMail, 0, 1);
            grid.Children.Add(lblConnectedApps, 0, 2);
            grid.Children.Add(labelTermCond, 0, 3);

            // Middle row is Auto so it fits the text grid inside it; the star
            // rows on either side share what is left.
            var grid2 = new Grid()
            {
                Margin = new Thickness(15, 15, 15, 35),
                RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                },

            };

            // Rows run top to bottom as check icon, text block and disconnect button; the button's
            // End vertical options settle it at the bottom of its row.
            grid2.Children.Add(grid1, 0, 0);
            grid2.Children.Add(grid, 0, 1);
            grid2.Children.Add(_btnDeleteFederation, 0, 2);

            var scrollView = new ScrollView()
            {
                Content = grid2
            };

            gridPrincipal.Children.Add(image);
            gridPrincipal.Children.Add(scrollView);

            Content = gridPrincipal;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Attaching here and removing in OnDisappearing keeps one subscription per appearance;
            // without the removal, each return to the page would add another handler, and one
            // click would run the flow more than once.
            _btnDeleteFederation.Clicked += DeleteFederationCommand;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _btnDeleteFederation.Clicked -= DeleteFederationCommand;
        }

        public Dictionary<string, object> Params
        {
            get
            {
                return null;
            }

            set
            {
                (BindingContext as BsUserFederatedViewModel).Params = value;
            }
        }

        /// <summary>
        /// The method is async void because it is an event handler; awaiting the popup keeps
        /// IsOperationRunning set while the user decides.
        /// </summary>
        private async void DeleteFederationCommand(object sender, System.EventArgs e)
        {
			// IsOperationRunning comes from ViewBase; a second click while the popup is open finds
			// it true and is ignored.
			if (!IsOperationRunning)
			{
				IsOperationRunning = true;
				var popup = new SyncFusionAlert(AppResources.ALERT_WARNING_LP, AppResources.DELETE_FEDERATION_WARNING, AppResources.OK, AppResources.CANCEL);
				// Only a true result runs the command; any other result skips it but still reaches
				// the reset below.
				if (await popup.ShowAsync())
				{
					_viewModel?.DeleteFederationCommand?.Execute(null);
				}
				// This runs after either popup outcome, so the button responds again once the
				// popup has closed.
				SetToFalseIsOperationRunning();
			}
        }
    }
}
