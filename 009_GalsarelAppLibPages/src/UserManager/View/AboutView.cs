/*
 * Builds the About page entirely in code: an app title and logo, device OS and app version rows, a
 * portal selector with a save button, and weather-data credits, all layered over a full-screen
 * background image. The constructor binds every label, button and command to an AboutViewModel
 * taken from the Bootstrapper. The portal picker is not built in the constructor: OnAppearing
 * creates it and inserts it into the portal grid, and OnDisappearing detaches and disposes it. The
 * portal button opens the picker, and the OK handler writes the chosen portal name back into the
 * view model's SelectedPortal, which the button's text is bound to.
 */
using System;

using Xamarin.Forms;

using Galsarel.App.LibPages.Commons;
using Galsarel.App.LibPages.Commons.Infrastructure;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.UserManager.ViewModel;
using Galsarel.App.LibPages.ViewModel;
using Galsarel.App.LibPages.Localization;
using System.Linq;
using System.Collections.ObjectModel;
using Galsarel.App.LibPages.Commons.Controls.Pickers;

namespace Galsarel.App.LibPages.UserManager.View
{
    public class AboutView : ViewBase
    {
        /// <summary>
        /// View model resolved once in the constructor and also used as the BindingContext, so
        /// code-behind writes and bindings act on the same instance.
        /// </summary>
        private AboutViewModel _vm;
        /// <summary>
        /// Portal names as strings, shared as the picker's ItemsSource and used to map a picker
        /// index back to a name.
        /// </summary>
        private ObservableCollection<object> _portals;

        /// <summary>
        /// Through nameof, each constant's value equals its own name, so these strings must match
        /// the view model's property names for the bindings to resolve.
        /// </summary>
        const string IsDebugEnviroment = nameof(IsDebugEnviroment);
        const string SelectedPortal = nameof(SelectedPortal);

        /// <summary>
        /// Null except between OnAppearing and OnDisappearing; the click handler and
        /// InitializePortalPicker both test for null.
        /// </summary>
        SyncFPicker _portalPicker;
        /// <summary>
        /// Kept as a field so the picker can be added to and removed from it outside the
        /// constructor.
        /// </summary>
        Grid _portalGrid;

        public AboutView()
        {
            _vm = Bootstrapper.InstanceOf<AboutViewModel>();
            BindingContext = _vm;

            // The order here must match the indexes set in InitializePortalPicker (galsarel 0,
            // dravemex 1, belsavo 2, thermo20 3); reordering one without the other selects the
            // wrong portal.
            _portals = new ObservableCollection<object>
            {
                Constants.enPortal.galsarel.ToString(),
                Constants.enPortal.dravemex.ToString(),
                Constants.enPortal.belsavo.ToString(),
                Constants.enPortal.thermo20.ToString(),
            };

            Title = AppResources.PAGENAME_ABOUT_LP;

            var lblAppTitle = new LabelTitleLibPages
            {
                Text = "Thermostat",
                VerticalTextAlignment = TextAlignment.Center
            };

            var imgLogo = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Source = ImageSource.FromFile("icon.png")
            };

            var logoGrid = new Grid
            {
                RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition { Height = GridLength.Auto},
                    new RowDefinition { Height = GridLength.Auto}
                }
            };

            logoGrid.Children.Add(lblAppTitle, 0, 0);
            logoGrid.Children.Add(imgLogo, 0, 1);

            var deviceVersion = new LabelLibPages
            {
                HorizontalOptions = LayoutOptions.EndAndExpand
            };

            // Bound by path to the view model's DeviceVersion; the label to its left holds the
            // fixed caption.
            deviceVersion.SetBinding(Label.TextProperty, new Binding("DeviceVersion"));

            var deviceInfoGrid = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 0, 0, 0),
                Children =
                {
                    new LabelLibPages
                    {
                         Text = AppResources.DEVICE_OS_LP,
                         HorizontalOptions = LayoutOptions.StartAndExpand
                    },
                   deviceVersion
                }
            };

            var appVersion = new LabelLibPages
            {
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            appVersion.SetBinding(Label.TextProperty, new Binding("AppVersion"));

            var appInfoGrid = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 0, 0, 0),
                Children =
                {
                    new LabelLibPages
                    {
                         Text = AppResources.APP_VERSION_LP,
                         HorizontalOptions = LayoutOptions.StartAndExpand
                    },
                   appVersion
                }
            };


            var infoGrid = new Grid
            {
                RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition { Height = GridLength.Auto},
                    new RowDefinition { Height = GridLength.Auto}
                }
            };

            infoGrid.Children.Add(deviceInfoGrid, 0, 0);
            infoGrid.Children.Add(appInfoGrid, 0, 1);

            var lblPortole = new Label
            {
                Text = AppResources.PORTALE,
            };
            // The label, the portal button and the save button all share this visibility binding,
            // so the whole portal section shows or hides as one unit.
            lblPortole.SetBinding(Label.IsVisibleProperty, new Binding(IsDebugEnviroment));

            var btnPortole = new Button
            {
                HeightRequest = 60,
                WidthRequest = 200,
                BackgroundColor = BelsavoColor.Gray60,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.White,
            };

            // The button shows the current portal name and updates whenever SelectedPortal
            // changes, including after an OK in the picker.
            btnPortole.SetBinding(Button.TextProperty, new Binding(SelectedPortal));
            btnPortole.SetBinding(Label.IsVisibleProperty, new Binding(IsDebugEnviroment));
            btnPortole.Clicked += (s, e) =>
            {
                // The picker is null before the first OnAppearing and after OnDisappearing, and a
                // click then does nothing.
                if (_portalPicker != null)
                {
                    _portalPicker.IsOpen = true;

                    var portals = _portalPicker.ItemsSource as System.Collections.Generic.List<string>;
                    // If the view model has no portal yet, the first entry of the list is used.
                    var selectedPortal = _vm.SelectedPortal ?? _portals.FirstOrDefault();
                    if (selectedPortal != null && portals != null)
                    {
                        _portalPicker.SelectedIndex = portals.IndexOf(selectedPortal.ToString());
                    }
                }
            };
            // Read once during construction from the view model, so the check uses the same
            // value the button's visibility is bound to.
            if(_vm.IsDebugEnviroment)
            {
                // In the debug environment, the disabled-user timestamp is placed one minute in
                // the past and the disabled-user mail is reset when the page is built.
                NotManagedFields.disabledUserTstamp = DateTime.Now.AddMinutes(-1.0);
                NotManagedFields.disabledUserMail = "";
            }

            var saveButton = new DefaultButton(ImageOrientation.Left)
            {
                Source = "btn_login.png",
                Text = "Salva",
                VerticalOptions = LayoutOptions.Start
            };
            // Save is shown only in the debug environment, and its action comes entirely from the
            // view model's SaveCommand.
            saveButton.SetBinding(Label.IsVisibleProperty, new Binding(IsDebugEnviroment));
            saveButton.SetBinding(DefaultButton.ClickCommandProperty, new Binding("SaveCommand"));

            // Row 0 holds the caption, row 1 the button, row 2 is the 5-unit row where
            // InitializePortalPicker later places the picker, and row 3 holds the save button.
            _portalGrid = new Grid
            {
                RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition { Height = GridLength.Auto},
                    new RowDefinition { Height = GridLength.Auto},
                    new RowDefinition { Height = new GridLength(5)},
                    new RowDefinition { Height = GridLength.Auto}
                }
            };

            _portalGrid.Children.Add(lblPortole, 0, 0);
            _portalGrid.Children.Add(btnPortole, 0, 1);
            _portalGrid.Children.Add(saveButton, 0, 3);

            var labelLink = new LabelLinkLibPages
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.StartAndExpand,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "https://openweathermap.org/"
            };

            // A tap on the link runs the view model's WeatherCreditsCommand with this page as the
            // parameter.
            labelLink.LinkClicked += (object sender, EventArgs args) => {
                 _vm?.WeatherCreditsCommand.Execute(this);
            };

            var LabelCredits = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new LabelLibPages
                    {
                         Text = AppResources.OPENWEATHERMAP_CREDITS + ":",
                         HorizontalTextAlignment = TextAlignment.Start,
                    },
                    labelLink
                }
            };

            // Device.OnPlatform takes iOS, Android and Windows Phone values in that order, so the
            // top padding is 20 on iOS, 15 on Android and 0 on Windows Phone. The star rows split
            // the height 1:1:2:1, giving the portal section twice the share of each other row.
            var grid = new Grid
            {
                Padding = new Thickness(15, Device.OnPlatform<int>(20, 15, 00), 15, 15),
                RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition { Height = GridLength.Star},
                    new RowDefinition { Height = GridLength.Star},
                    new RowDefinition { Height = new GridLength(2, GridUnitType.Star)},
                    new RowDefinition { Height = GridLength.Star}
                }
            };

            grid.Children.Add(logoGrid, 0, 0);
            grid.Children.Add(infoGrid, 0, 1);
            grid.Children.Add(_portalGrid, 0, 2);
            grid.Children.Add(LabelCredits, 0, 3);

            var scroll = new ScrollView
            {
                Content = grid
            };

            var bk = new Image
            {
                Source = ImageSource.FromFile("background.png"),
                Aspect = Aspect.Fill,
            };

            // With AbsoluteLayoutFlags.All, the rectangle (0, 0, 1, 1) is proportional, so both
            // children fill the whole layout; the background is added first and therefore sits
            // under the scroll view.
            Content = new AbsoluteLayout()
            {
                Children =
                {
                 {
                    bk,
                    new Rectangle (0, 0, 1, 1),
                    AbsoluteLayoutFlags.All
                 },
                {
                    scroll,
                    new Rectangle (0, 0, 1, 1),
                    AbsoluteLayoutFlags.All
                }
                }
            };
        }

        /// <summary>
        /// The picker is rebuilt on every appearance because OnDisappearing disposes it.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            InitializePortalPicker();
        }

        /// <summary>
        /// Cleanup order: close the dialog, unhook both handlers, take the picker out of the grid,
        /// dispose it, and null the field so the next InitializePortalPicker builds a new one.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (_portalPicker != null)
            {
                _portalPicker.IsOpen = false;
                _portalPicker.CustomOkButtonClicked -= OnPortalPickerOkButtonClicked;
                _portalPicker.CustomCancelButtonClicked -= OnPortalPickerCancelButtonClicked;
                _portalGrid.Children.Remove(_portalPicker);
                _portalPicker.Dispose();
                _portalPicker = null;
            }
        }

        /// <summary>
        /// The null check stops a second picker from being added to the grid if OnAppearing runs
        /// again without an OnDisappearing in between.
        /// </summary>
        void InitializePortalPicker()
        {
            if (_portalPicker == null)
            {
                _portalPicker = new SyncFPicker(Syncfusion.SfPicker.XForms.PickerMode.Dialog, PickerType.Undefined)
                {
                    ItemsSource = _portals
                };
                _portalPicker.CustomOkButtonClicked += OnPortalPickerOkButtonClicked;
                _portalPicker.CustomCancelButtonClicked += OnPortalPickerCancelButtonClicked;

                // Sets the starting index from the stored portal, e.g. belsavo gives 2.
                switch (NotManagedFields.portal)
                {
                    case Constants.enPortal.galsarel:
                        _portalPicker.SelectedIndex = 0;
                        break;

                    case Constants.enPortal.dravemex:
                        _portalPicker.SelectedIndex = 1;
                        break;

                    case Constants.enPortal.belsavo:
                        _portalPicker.SelectedIndex = 2;
                        break;

                    case Constants.enPortal.thermo20:
                        _portalPicker.SelectedIndex = 3;
                        break;
                }

                // Copies the starting selection into the view model, e.g. index 2 gives
                // _portals[2], which is "belsavo", so the button text matches the stored portal
                // before any user choice.
                _vm.SelectedPortal = _portals[Convert.ToInt32(_portalPicker.SelectedIndex)].ToString();

                // Placed in row 2 of the portal grid, between the portal button and the save
                // button.
                _portalGrid.Children.Add(_portalPicker, 0, 2);
            }
        }

        /// <summary>
        /// Cancel only closes the dialog; SelectedPortal keeps its previous value.
        /// </summary>
        void OnPortalPickerCancelButtonClicked(object sender, EventArgs e)
        {
            var picker = sender as SyncFPicker;
            if (picker != null)
            {
                picker.IsOpen = false;
            }
        }

        /// <summary>
        /// Takes the first item of the new selection; a null NewValue, or a first item that is not
        /// a string, sets SelectedPortal to null.
        /// </summary>
        void OnPortalPickerOkButtonClicked(object sender, ButtonSelectionChangedEventArgs e)
        {
            _vm.SelectedPortal = e.NewValue?[0] as string;
            _portalPicker.IsOpen = false;
        }
    }
}
