/*
 * Builds the delete-account confirmation page in code, with a DeleteUserPreconfirmationViewModel
 * as binding context supplying email, password, error text, indicator visibility, button opacity
 * and the confirm command by property name. The back button is handled in code: it pops the
 * navigation stack behind a time-based guard against repeated taps. A background image sits under
 * a scroll view holding the form grid. A SizeChanged handler on the content records its height
 * and, when the height drops, pushes the button row up by the lost amount. On appearing, both
 * entries are unfocused.
 */
namespace Galsarel.App.LibPages.UserManager.View
{
    using System;
    using Galsarel.App.Common;
    using Galsarel.App.LibPages.Commons.Infrastructure;
    using Galsarel.App.LibPages.Commons.Controls;
    using Galsarel.App.LibPages.Localization;
    using Galsarel.App.LibPages.ViewModel;
    using Galsarel.App.LibPages.UserManager.ViewModel;
    using Xamarin.Forms;

    public class DeleteUserPreconfirmationView : ViewBase
    {
        #region Fields
        private EntryLibPages _emailAddressEntry;
        private EntryLibPages _userPasswordEntry;
        /// <summary>
        /// Last recorded content height; 0 means none has been recorded yet.
        /// </summary>
        private double _sizeValue;
        /// <summary>
        /// Becomes true after the first SizeChanged. The first event only sets this flag, the
        /// second records a height, and later events adjust the margin.
        /// </summary>
        private bool _wasSizeChanged;
        #endregion

        public DeleteUserPreconfirmationView()
        {
            Title = AppResources.PAGENAME_DELUSER;
            BindingContext = Bootstrapper.InstanceOf<DeleteUserPreconfirmationViewModel>();
            InitializeComponents();
        }

        /// <summary>
        /// IsOperationRunning blocks further taps until SetToFalseIsOperationRunning clears it
        /// after OperationDelay. PopAsync is not awaited, so the delay alone decides when the guard
        /// lifts.
        /// </summary>
        private void OnBackButtonClick(object sender, System.EventArgs e)
        {
            if (!IsOperationRunning)
            {
                IsOperationRunning = true;
                Navigation.PopAsync();

                this.SetToFalseIsOperationRunning(OperationDelay);
            }
        }

        private void InitializeComponents()
        {
            var titleLbl = new LabelTitleLibPages()
            {
                Text = AppResources.TITLE_DELACCOUNT,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            var imageAccount = new Image
            {
                Source = ImageSource.FromFile("img_account.png"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            var warningLbl = new LabelLibPages()
            {
                Text = AppResources.DELACCOUNTWARNING
            };

            _emailAddressEntry = new EntryLibPages()
            {
                Placeholder = AppResources.EMAIL_LP,
                AutomationId = "txtUser",
                Keyboard = Keyboard.Email
            };
            _emailAddressEntry.SetBinding(Entry.TextProperty, "EmailAddress");
            // The view model controls whether the email can be edited.
            _emailAddressEntry.SetBinding(VisualElement.IsEnabledProperty, path: "EmailAddressIsEnabled");

            _userPasswordEntry = new EntryLibPages()
            {
                Placeholder = AppResources.PASSWORD,
                IsPassword = true,
                AutomationId = "txtPwd",
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };
            _userPasswordEntry.SetBinding(Entry.TextProperty, "Password");

            // A height of 0 keeps the label collapsed until ErrorMessageHeightRequest supplies a
            // height.
            var labelLoginResult = new LabelActionResultLibPages()
            {
                HeightRequest = 0
            };
            labelLoginResult.SetBinding(Label.TextProperty, "ErrorMessage");
            labelLoginResult.SetBinding(VisualElement.HeightRequestProperty, "ErrorMessageHeightRequest");

            // The spinner is always running, so the bound visibility alone decides whether it
            // shows.
            var activityIndicator = new ActivityIndicator()
            {
                IsRunning = true,
                IsVisible = false
            };
            activityIndicator.SetBinding(VisualElement.IsVisibleProperty, "ActivityIndicatorIsVisible");


            var backButton = new DefaultButton(ImageOrientation.LeftFixedYCentered)
            {
                Source = "ic_Back.png",
                AutomationId = "cmdBack",
                Text = AppResources.BACK,
                HorizontalOptions = LayoutOptions.Start
            };
            backButton.Clicked += OnBackButtonClick;
            // Both buttons share ButtonsOpacity, so the view model dims them together.
            backButton.SetBinding(VisualElement.OpacityProperty, "ButtonsOpacity");

            var confirmButton = new DefaultButton(ImageOrientation.LeftFixedYCentered)
            {
                Source = "btn_login.png",
                AutomationId = "cmdConfirmDelete",
                Text = AppResources.CONFIRM_DELETE,
                HorizontalOptions = LayoutOptions.End
            };
            // Confirmation goes through the view model command, unlike the back button, which is
            // handled in this class.
            confirmButton.SetBinding(DefaultButton.ClickCommandProperty, path: "ConfirmButtonCommand");
            confirmButton.SetBinding(VisualElement.OpacityProperty, "ButtonsOpacity");

            var backdrop = new Image
            {
                Source = ImageSource.FromFile("background.png"),
                Aspect = Aspect.Fill
            };

            // Two equal columns, with back on the left and confirm on the right. The bottom margin
            // of 10 is the baseline that the SizeChanged handler raises and restores.
            var buttonsGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                ColumnDefinitions = new ColumnDefinitionCollection()
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                Margin = new Thickness(0, 0, 0, 10)
            };
            buttonsGrid.Children.Add(backButton, 0, 0);
            buttonsGrid.Children.Add(confirmButton, 1, 0);

            // Fixed 40 and 180 rows hold the title and image. Auto rows hold the indicator, email
            // and password. A star row gives the warning all remaining height, and the final auto
            // row holds the error label.
            var layoutGrid = new Grid
            {
                Margin = new Thickness(15, 15, 15, 35),
                RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition { Height = 40 },
                    new RowDefinition { Height = 180 },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            layoutGrid.Children.Add(titleLbl, 0, 0);
            layoutGrid.Children.Add(imageAccount, 0, 1);
            layoutGrid.Children.Add(activityIndicator, 0, 2);
            layoutGrid.Children.Add(_emailAddressEntry, 0, 3);
            layoutGrid.Children.Add(_userPasswordEntry, 0, 4);
            layoutGrid.Children.Add(warningLbl, 0, 5);
            layoutGrid.Children.Add(labelLoginResult, 0, 6);
            layoutGrid.Children.Add(buttonsGrid, 0, 7);

            var scrollViewer = new ScrollView
            {
                Content = layoutGrid
            };

            var grid = new Grid();
            grid.Children.Add(backdrop);
            grid.Children.Add(scrollViewer);
            Content = grid;

            // Example: once 800 is recorded, a shrink to 500 gives an increment of 300 and a
            // bottom margin of 310, and 500 is recorded. A return to 800 gives -300, which resets
            // the margin to 10.
            Content.SizeChanged += (s, e) =>
            {
                // The pattern match also yields the typed View whose Height is read below.
                if (s is View view) // to avoid setting margin when SizeChanged happens at Init
                {
                    // Nothing is recorded yet, so there is no baseline to compare against.
                    if (_sizeValue != 0)
                    {
                        var increment = _sizeValue - view.Height;
                        buttonsGrid.Margin = increment > 0 ? new Thickness(0, 0, 0, increment + 10) : new Thickness(0, 0, 0, 10);
                        _sizeValue = view.Height;
                    }
                    else
                    {
                        if (_wasSizeChanged)
                        {
                            _sizeValue = view.Height;
                        }
                    }

                    _wasSizeChanged = true;
                }
            };
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Clears focus from both entries each time the page is shown.
            _emailAddressEntry.Unfocus();
            _userPasswordEntry.Unfocus();
        }
    }
}
