/*
 * Builds, entirely in code, the location-services settings screen for a house. A header above a
 * devices list holds the location name with inline editing, a location-services switch, and a
 * distance threshold set through a slider and a numeric entry. Nearly every control binds by
 * property name to the SettingsLocationServicesViewModel resolved from the Bootstrapper, which is
 * also kept in ViewModel. The switch is changed only from code: a transparent button over it sends
 * taps through a connectivity check, a phone location-permission check and an address check before
 * the view model changes and its LocationStateChangedCommand runs. A messaging-center subscription
 * lets other code force the switch state, and the save-distance click handler is attached on
 * appearing and detached on disappearing.
 */
using System;
using Galsarel.App.LibPages.Commons.Converters;
using Galsarel.App.LibPages.Commons.Infrastructure;
using Syncfusion.SfRangeSlider.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Galsarel.App.LibPages.Commons.Controls.Switches;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.Common.Helpers;
using Device = Xamarin.Forms.Device;
using Galsarel.App.LibPages.Commons.Controls.Entries;
using Galsarel.App.LibPages.ViewModel;
using Galsarel.App.LibPages.Commons.Controls.PopUps;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.Common.CustomApp;
using Galsarel.App.Common;

namespace Galsarel.App.LibPages
{
    /// <summary>
    /// Derives from ViewBase, whose IsOperationRunning flag, SetToFalseIsOperationRunning and
    /// ShowError are used below to block repeated switch taps and show timed errors.
    /// </summary>
    public class SettingsLocationServicesView : ViewBase
    {
        private readonly SfRangeSlider _sliderDistance;
        /// <summary>
        /// Binding path shared by the overlay labels over the distance row; it names a view-model
        /// property, so renaming that property means changing this string too.
        /// </summary>
        private const string UserCanEdit = "UserCanEdit";
        public readonly SettingsLocationServicesViewModel ViewModel;
        private readonly SyncFSwitch _sfSwitchLocationEnabled;
        private readonly EntryLibPages _editLocation;
        readonly IKeyboardHelper _keyboardHelper;
        readonly ImageButton _btnSaveDistance;
        private readonly ICustomApp _customApp;
        private readonly NumericEntry _sliderDistanceValueLabel;
        /// <summary>
        /// Set from the second tuple item of the forced-state message, and set to true after an
        /// empty-address refusal in ProcessToggle; while false, that refusal shows no error. It is
        /// distinct from ViewModel.IsUser, which gates switch taps.
        /// </summary>
        private bool _isUser;

        public SettingsLocationServicesView()
        {
            // Every string binding below resolves against this context; ViewModel keeps the same
            // object typed, and is null if the resolved instance is not a
            // SettingsLocationServicesViewModel.
            BindingContext = Bootstrapper.InstanceOf<SettingsLocationServicesViewModel>();

            Title = AppResources.TITLE_LOCATION_SERVICES;
            ViewModel = BindingContext as SettingsLocationServicesViewModel;
            _keyboardHelper = DependencyService.Get<IKeyboardHelper>();

            LabelLibPages itemHouseLabel = new LabelLibPages()
            {
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontAttributes = FontAttributes.Bold
            };
            itemHouseLabel.SetBinding(Label.TextProperty, new Binding("ThermostatHouseName"));

            Grid labelGrid = new Grid() { HorizontalOptions = LayoutOptions.FillAndExpand };
            labelGrid.Children.Add(itemHouseLabel, 0, 0);

            LabelLibPages locationLabel = new LabelLibPages()
            {
                Text = AppResources.LOCATION,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontAttributes = FontAttributes.Bold
            };
            LabelLibPages locationLAddressabel = new LabelLibPages()
            {
                FontAttributes = FontAttributes.Italic,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            locationLAddressabel.SetBinding(Label.TextProperty, new Binding("LocationAddress"));
            locationLAddressabel.SetBinding(IsEnabledProperty, new Binding("LocationIsEnabled"));

            StackLayout displayNameLayout = new StackLayout { Orientation = StackOrientation.Vertical };

            // NegationConverter inverts IsInEditNameMode, so this display stack shows only outside
            // edit mode while _editLocation shows only in it.
            displayNameLayout.SetBinding(IsVisibleProperty, new Binding("IsInEditNameMode", converter: new NegationConverter()));
            displayNameLayout.Children.Add(locationLabel);
            displayNameLayout.Children.Add(locationLAddressabel);

            var editLocationBtn = new ImageButton
            {
                Source = "img_04.png",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.End,
                HasOpacityBinding = true,
            };

            editLocationBtn.SetBinding(ImageButton.SourceProperty, new Binding("EditButtonImage"));
            editLocationBtn.SetBinding(ImageButton.ClickCommandProperty, new Binding("EditLocationCommand"));
            // The button both runs EditLocationCommand through its binding and raises Clicked,
            // where EditLocationClicked focuses the entry or hides the keyboard depending on
            // IsInEditNameMode at that moment.
            editLocationBtn.Clicked += EditLocationClicked;
            editLocationBtn.HeightRequest = 30;

            _editLocation = new EntryLibPages
            {
                BackgroundColor = BelsavoColor.Gray20,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            // Two-way, so text typed here flows back to EditLocationName in the view model.
            _editLocation.SetBinding(Entry.TextProperty, new Binding("EditLocationName", BindingMode.TwoWay));
            _editLocation.SetBinding(IsVisibleProperty, new Binding("IsInEditNameMode"));

            Grid logoGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection()
                    {
                        new ColumnDefinition {Width = new GridLength(3.0, GridUnitType.Star)},
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                    },

                HorizontalOptions = LayoutOptions.Fill,
                HeightRequest = 70,
                Padding = new Thickness(0, 10, 0, 10)
            };

            // Entry and display stack share cell (0,0); their opposite visibility bindings mean
            // only one of them is shown at a time.
            logoGrid.Children.Add(_editLocation, 0, 0);
            logoGrid.Children.Add(displayNameLayout, 0, 0);
            logoGrid.Children.Add(editLocationBtn, 1, 0);


            _sfSwitchLocationEnabled = new SyncFSwitch { HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };

            // Sized like the switch and added to the same cell after it, so this transparent
            // button lies on top and takes the taps; the switch itself changes only when code sets
            // SelectedIndex.
            Button btnLateralePosteriore = new Button
            {
                HeightRequest = _sfSwitchLocationEnabled.HeightRequest,
                WidthRequest = _sfSwitchLocationEnabled.WidthRequest,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            btnLateralePosteriore.Clicked += OnLocationServiceSwitchClicked;

            LabelLibPages locationServiceLabel = new LabelLibPages
            {
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontAttributes = FontAttributes.Bold,
                Text = AppResources.LOCATION_SERVICES
            };

            Grid setLocationServiceSwitch = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            setLocationServiceSwitch.Children.Add(locationServiceLabel, 0, 0);
            setLocationServiceSwitch.Children.Add(_sfSwitchLocationEnabled, 1, 0);
            setLocationServiceSwitch.Children.Add(btnLateralePosteriore, 1, 0);


            LabelLibPages locationServiceDescriptionLabel = new LabelLibPages
            {
                FontAttributes = FontAttributes.Italic,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = AppResources.LOCATION_SERVICES_DESCRIPTION,
                Margin = new Thickness(0, 0, 0, 5)
            };

            BoxView line2 = new BoxView
            {
                HeightRequest = 2,
                BackgroundColor = BelsavoColor.White80,
            };

            LabelLibPages distanceThreshold = new LabelLibPages
            {
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontAttributes = FontAttributes.Bold,
                Text = AppResources.LOCATION_DISTANCE_THRESHOLD
            };

            // Distance runs from 1 to 100 in whole steps; the value is two-way bound to
            // DistanceSliderValue, which the numeric entry also binds, so editing either one
            // updates the other through the view model.
            _sliderDistance = new SfRangeSlider
            {
                Maximum = 100,
                Minimum = 1,
                Orientation = Syncfusion.SfRangeSlider.XForms.Orientation.Horizontal,
                TrackColor = Color.LightGray,
                TrackSelectionColor = Color.LightSeaGreen,
                ShowRange = false,
                ShowValueLabel = false,
                HeightRequest = 40,
                StepFrequency = 1,
                TickPlacement = Syncfusion.SfRangeSlider.XForms.TickPlacement.None
            };
            _sliderDistance.SetBinding(SfRangeSlider.ValueProperty, new Binding("DistanceSliderValue", BindingMode.TwoWay));
            // Slider and entry take both their enabled state and their opacity from the same
            // LocationIsEnabledAndIsConsent property.
            _sliderDistance.SetBinding(IsEnabledProperty, new Binding("LocationIsEnabledAndIsConsent"));
            _sliderDistance.SetBinding(OpacityProperty, new Binding("LocationIsEnabledAndIsConsent", BindingMode.TwoWay, new BoolToOpacityConverter()));

            // Empty label placed in the same header row as the distance row and added after it, so
            // it covers that row. When UserCanEdit is true it is input-transparent and taps reach
            // the slider; when false it catches them and TapGestureRecognizerTapped runs the
            // consent check instead.
            Label labelInputTransparent = new Label();
            labelInputTransparent.SetBinding(InputTransparentProperty, new Binding(UserCanEdit));

            TapGestureRecognizer labelInputTransparentGestureRecognizer = new TapGestureRecognizer();
            labelInputTransparentGestureRecognizer.Tapped += TapGestureRecognizerTapped;
            labelInputTransparent.GestureRecognizers.Add(labelInputTransparentGestureRecognizer);

            Grid grid1 = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection()
                {
                    new ColumnDefinition {Width = GridLength.Auto},
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition {Width = GridLength.Auto},
                },

                VerticalOptions = LayoutOptions.Start,
            };
            _sliderDistanceValueLabel = new NumericEntry
            {
                WidthRequest = 50,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End,
            };
            // Text is bound to the same DistanceSliderValue as the slider, so typing a number
            // moves the slider and dragging the slider rewrites the text.
            _sliderDistanceValueLabel.SetBinding(Entry.TextProperty, new Binding("DistanceSliderValue", BindingMode.TwoWay));
            _sliderDistanceValueLabel.SetBinding(IsEnabledProperty, new Binding("LocationIsEnabledAndIsConsent"));
            _sliderDistanceValueLabel.SetBinding(OpacityProperty, new Binding("LocationIsEnabledAndIsConsent", BindingMode.TwoWay, new BoolToOpacityConverter()));
            // When the entry loses focus, empty text is refilled from the slider; for example,
            // clearing the field while the slider shows 25 puts "25" back. A slider value of 0 is
            // raised to the minimum of 1.
            _sliderDistanceValueLabel.Unfocused += (obj, focusedEventArgs) =>
            {
                if (string.IsNullOrEmpty(_sliderDistanceValueLabel.Text))
                {
                    _sliderDistanceValueLabel.Text = _sliderDistance.Value.ToString();
                }
                if (_sliderDistance.Value == 0)
                {
                    _sliderDistance.Value = 1;
                }
            };
            LabelLibPages kmLabel = new LabelLibPages()
            {
                Text = AppResources.LOCATION_SERVICE_KM
            };
            Label labelInputTransparentShading = new Label();
            labelInputTransparentShading.SetBinding(IsEnabledProperty, new Binding(UserCanEdit, converter: new NegationConverter()));
            labelInputTransparentShading.GestureRecognizers.Add(labelInputTransparentGestureRecognizer);

            StackLayout distanceLayout = new StackLayout();
            distanceLayout.Children.Add(_sliderDistanceValueLabel);
            distanceLayout.Children.Add(kmLabel);
            distanceLayout.Spacing = 0;
            distanceLayout.Margin = new Thickness(0, 0, 10, 0);
            distanceLayout.Orientation = StackOrientation.Horizontal;

            _btnSaveDistance = new ImageButton
            {
                Source = "img_04.png",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.End,
                HeightRequest = 40,
                WidthRequest = 40
            };
            // The save button shows only while ChangedAndLocationEnabled is true; its click
            // handler is attached in OnAppearing rather than here.
            _btnSaveDistance.SetBinding(IsVisibleProperty, new Binding("ChangedAndLocationEnabled", mode: BindingMode.TwoWay));
            _btnSaveDistance.SetBinding(OpacityProperty, new Binding("ChangedAndLocationEnabled", mode: BindingMode.TwoWay, converter: new BoolToOpacityConverter()));
            grid1.Children.Add(distanceLayout, 0, 0);
            grid1.Children.Add(_sliderDistance, 1, 0);
            grid1.Children.Add(_btnSaveDistance, 2, 0);


            BoxView line3 = new BoxView
            {
                HeightRequest = 2,
                BackgroundColor = BelsavoColor.White80,

            };



            LabelLibPages manageDevicesLabel = new LabelLibPages()
            {
                Text = AppResources.MANAGE_DEVICES,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
            };
            manageDevicesLabel.SetBinding(IsEnabledProperty, new Binding("LocationIsEnabled"));

            DefaultButton okBtn = new DefaultButton(ImageOrientation.Center)
            {
                FullSize = true,
                Source = "img_04.png",
                IsVisible = false
            };

            okBtn.SetBinding(DefaultButton.ClickCommandProperty, new Binding("OkCommand"));
            okBtn.SetBinding(IsVisibleProperty, new Binding("Changed", BindingMode.TwoWay));

            DevicesListView itemsListView = new DevicesListView();
            // Device rows, and their delete, enable-toggle, confirm-edit and consent-check
            // commands, all come from the view model.
            itemsListView.SetBinding(DevicesListView.ItemsSourceProperty, new Binding("Devices"));
            itemsListView.SetBinding(DevicesListView.DeleteCommandProperty, new Binding("DeleteDeviceCommand"));
            itemsListView.SetBinding(DevicesListView.DeviceEnableToggleCommandProperty, new Binding("DeviceEnableToggleCommand"));
            itemsListView.SetBinding(DevicesListView.ConfirmEditCommandProperty, new Binding("ConfirmEditCommand"));
            itemsListView.SetBinding(DevicesListView.CheckGeolocationConsentCommandProperty, new Binding("CheckGeolocationConsentCommand"));                       
            // The whole settings form is the list header, so it scrolls together with the device
            // rows; nine auto-height rows stack the sections in order, with the tap-catching label
            // sharing the distance row.
            itemsListView.Header = new Grid()
            {
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition{ Height= GridLength.Auto},
                    new RowDefinition{ Height= GridLength.Auto},
                    new RowDefinition{ Height= GridLength.Auto},
                    new RowDefinition{ Height= GridLength.Auto},
                    new RowDefinition{ Height= GridLength.Auto},
                    new RowDefinition{ Height= GridLength.Auto},
                    new RowDefinition{ Height= GridLength.Auto},
                    new RowDefinition{ Height= GridLength.Auto},
                    new RowDefinition{ Height= GridLength.Auto},
                },
                Padding = new Thickness(16, 0, 16, 0),
                Children = {
                    {labelGrid, 0, 0},
                    {logoGrid, 0, 1 },

                    {line2, 0, 2 },
                    {setLocationServiceSwitch,0,3 },
                    {locationServiceDescriptionLabel,0,4 },    

                    {distanceThreshold,0,5 },
                    { grid1, 0,6 },
                    { labelInputTransparent, 0,6 },   
                    { line3, 0,7 }, 
                    {manageDevicesLabel , 0,8}
                 }
            };

            StackLayout stackLayout = new Xamarin.Forms.StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,                
                Padding = new Thickness(0, 16, 0, 16),
                Children = { itemsListView }
            };

            Image imgBackground = new Image
            {
                Source = ImageSource.FromFile("background.png"),
                Aspect = Aspect.Fill

            };

            // Background image and content both use proportional bounds (0,0,1,1) with all flags,
            // so each fills the page and the content draws over the image.
            Content = new AbsoluteLayout
            {
                Children = { { imgBackground, new
                    Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All },

                    { stackLayout,new Rectangle(0, 0, 1, 1),
                        AbsoluteLayoutFlags.All }
                }
            };
            // Lets other code force the switch: Item1 is the new enabled state and Item2 replaces
            // _isUser. After the state is applied, CheckLocationEnabled turns the switch off again
            // and prompts for permission if no location permission is granted.
            MessagingCenter.Subscribe<object, Tuple<bool, bool>>(this, CommunicationMessage.ForcedLocationServicesState.ToString(), (vm, tuple) =>
            {
                _isUser = tuple.Item2;
                SetLocationToggleValue(tuple.Item1);
                CheckLocationEnabled();

            });

            _customApp = DependencyService.Get<ICustomApp>();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // On Android the slider is set again to the view model distance on every appearance,
            // and Changed is then cleared so that this reset does not show the save button as if
            // the user had edited the distance.
            if (OSVersionHelper.AndroidOSVersion != 0)
            {
                _sliderDistance.Value = ViewModel.DistanceSliderValue;
                ViewModel.Changed = false;
            }

            // Both entries lose focus, so no editor is left active when the page shows again.
            _editLocation.Unfocus();
            _sliderDistanceValueLabel.Unfocus();
            _sliderDistance.Value = _sliderDistance.Value;
            // Attached here and removed in OnDisappearing, keeping the pair balanced so repeated
            // visits do not stack handlers.
            _btnSaveDistance.Clicked += EditDistanceCommand;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Without this removal, each later appearance would add another subscription and one
            // click would run EditDistanceCommand several times.
            _btnSaveDistance.Clicked -= EditDistanceCommand;
        }

        /// <summary>
        /// Returns true as soon as any entry from AreLocationPermissionsGranted has a true value.
        /// If the result is null, empty or all false, it turns the switch and
        /// ViewModel.LocationIsEnabled off, shows a permission prompt for the platform, and returns
        /// false.
        /// </summary>
        private bool CheckLocationEnabled()
        {
            var permissions = _customApp.AreLocationPermissionsGranted();
            if (permissions != null)
            {
                foreach (var key in permissions)
                {
                    //- check if at least one location is enabled
                    if (key.Value)
                    {
                        return true;
                    }
                }
            }
            // - Disable the Location toggle
            if (_sfSwitchLocationEnabled != null)
            {
                // Index 0 is the off position, matching SetLocationToggleValue, which maps false
                // to 0.
                _sfSwitchLocationEnabled.SelectedIndex = 0;
                ViewModel.LocationIsEnabled = false;
            }
            //- Display popup for accept phone permissions
            if (Device.RuntimePlatform.Equals("iOS"))
            {
                // On iOS the alert only informs and appears after one second; the timer callback
                // returns false, so it fires once.
                Device.StartTimer(TimeSpan.FromMilliseconds(1000), () =>
                {
                    var syncFusionAlert = new SyncFusionAlert(AppResources.PHONE_PERMISSION_TITLE, AppResources.LOCATION_RIGHTS, AppResources.OK, null);
                    syncFusionAlert.Show(false);
                    return false;
                });
            }
            //- Android with dialog or open Settings
            else if (Device.RuntimePlatform.Equals("Android"))
            {

                var text = AppResources.PHONE_LOCATION_PERMISSION;
                // On Android the rationale flag picks both the message and what OK does: when
                // true, OK opens the permission settings; when false, OK requests the location
                // permission directly.
                var shouldShowRequestPermissionRationale = _customApp.ShouldShowRequestPermissionRationale(enPhonePermissionTypes.FINE_LOCATION);
                if (shouldShowRequestPermissionRationale)
                {
                    text = AppResources.PHONE_LOCATION_PERMISSION_SETTINGS;
                }
                var syncFusionAlert = new SyncFusionAlert(AppResources.PHONE_PERMISSION_TITLE, text, AppResources.OK, null);
                syncFusionAlert.Show(() =>
                {
                    if (shouldShowRequestPermissionRationale)
                    {
                        _customApp.OpenPermissionSettings();
                    }
                    else
                    {
                        _customApp.RequestLocationPermission();
                    }
                });
            }
            return false;
        }

        /// <summary>
        /// Runs the view model's consent check with the tapped view as parameter, only when the
        /// command exists and CanExecute allows it.
        /// </summary>
        private void TapGestureRecognizerTapped(object sender, EventArgs e)
        {
            if (ViewModel.CheckGeolocationConsentCommand != null && ViewModel.CheckGeolocationConsentCommand.CanExecute(sender))
            {
                ViewModel.CheckGeolocationConsentCommand.Execute(sender);
            }
        }

        /// <summary>
        /// Handles taps on the transparent button over the switch. Nothing happens while
        /// IsOperationRunning is set, when ViewModel is null or when ViewModel.IsUser is false.
        /// Otherwise the switch is flipped, and the flag is released through
        /// SetToFalseIsOperationRunning(1000).
        /// </summary>
        async void OnLocationServiceSwitchClicked(object sender, EventArgs e)
        {
            if (!IsOperationRunning)
            {
                if (ViewModel != null)
                {
                    if (ViewModel.IsUser)
                    {
                        IsOperationRunning = true;
                        // The flag, set just before this, keeps further taps out while
                        // connectivity is awaited, and no switch change happens before the result.
                        if (await DependencyService.Get<CheckConnectivity.cCheckConnectivity>().CheckConnection())
                        {
                            // Off to on: the switch is shown as on first, and ProcessToggle may
                            // turn it back off if the permission or the address is missing.
                            if (_sfSwitchLocationEnabled.SelectedIndex.Equals(0))
                            {
                                _sfSwitchLocationEnabled.SelectedIndex = 1;
                                ProcessToggle();
                            }
                            else
                            {
                                // On to off needs no checks. LocationIsEnabled was just set to
                                // false, so the conditional always logs SETTINGS_GEOLOCATION_0
                                // before LocationStateChangedCommand runs.
                                _sfSwitchLocationEnabled.SelectedIndex = 0;
                                ViewModel.LocationIsEnabled = false;
                                _customApp.FirebaseLogEvent(ViewModel.LocationIsEnabled ? enFirebaseEvents.SETTINGS_GEOLOCATION_1 : enFirebaseEvents.SETTINGS_GEOLOCATION_0, "Settings", "");
                                ViewModel.LocationStateChangedCommand.Execute(this);
                            }
                        }
                        else
                        {
                            // With no connection the switch is forced off whatever its previous
                            // state, and the error is shown with a 3000 duration argument.
                            _sfSwitchLocationEnabled.SelectedIndex = 0;
                            ViewModel.LocationIsEnabled = false;
                            ShowError(AppResources.LOGIN_KO_ConnectionUnavailable, 3000);
                        }

                        SetToFalseIsOperationRunning(1000);
                    }
                }

            }
        }
        /// <summary>
        /// Called after the switch has been shown as on. If CheckLocationEnabled fails, it has
        /// already reset the switch and prompted. If location is not yet enabled and no address is
        /// set, enabling is refused. Otherwise LocationIsEnabled becomes true,
        /// SETTINGS_GEOLOCATION_1 is always logged, and LocationStateChangedCommand runs.
        /// </summary>
        private void ProcessToggle()
        {
            // - Check phone location permission setting
            if (CheckLocationEnabled())
            {
                // Example: with LocationAddress empty and LocationIsEnabled false, the first
                // refusal while _isUser is false shows no error, later refusals show it, and the
                // switch returns to index 0 because LocationIsEnabled is still false.
                if (!ViewModel.LocationIsEnabled && string.IsNullOrEmpty(ViewModel.LocationAddress))
                {
                    if (_isUser)
                    {
                        ShowError(AppResources.ERROR_EMPTY_ADDRESS_LOCATIONSERVICES_ENABLED, 4000);
                    }
                    _isUser = true;
                    _sfSwitchLocationEnabled.SelectedIndex = ViewModel.LocationIsEnabled ? 1 : 0;
                }
                else
                {
                    ViewModel.LocationIsEnabled = true;
                    _customApp.FirebaseLogEvent(ViewModel.LocationIsEnabled ? enFirebaseEvents.SETTINGS_GEOLOCATION_1 : enFirebaseEvents.SETTINGS_GEOLOCATION_0, "Settings", "");
                    ViewModel.LocationStateChangedCommand.Execute(this);
                }
            }
        }

        /// <summary>
        /// Works next to the bound EditLocationCommand: outside edit mode it focuses the hidden
        /// entry, and in edit mode it hides the keyboard.
        /// </summary>
        void EditLocationClicked(object sender, EventArgs e)
        {
            if (ViewModel != null)
            {
                if (!ViewModel.IsInEditNameMode)
                {
                    _editLocation.Focus();
                }
                else
                {
                    _keyboardHelper.HideKeyboard();
                }
            }
        }

        /// <summary>
        /// Keeps the switch index and ViewModel.LocationIsEnabled in step, true to 1 and false to
        /// 0; does nothing if ViewModel is null.
        /// </summary>
        public void SetLocationToggleValue(bool isLocationEnabled)
        {
            if (ViewModel != null)
            {
                _sfSwitchLocationEnabled.SelectedIndex = isLocationEnabled ? 1 : 0;
                ViewModel.LocationIsEnabled = isLocationEnabled;
            }
        }

        /// <summary>
        /// Click handler for the save-distance button, attached in OnAppearing. Distances below 5
        /// need confirmation: a value of 3 shows the warning and runs EditDistanceCommand only if
        /// ShowAsync returns true, while 5 or more runs it at once. The null-conditional calls skip
        /// execution when the command is null.
        /// </summary>
        public async void EditDistanceCommand(object sender, EventArgs e)
        {
            if (ViewModel.DistanceSliderValue < 5)
            {
                var syncFusionAlert = new SyncFusionAlert(AppResources.ALERT_WARNING_LP,
                    AppResources.LOCALIZATION_WARNING_THRESHOLD, AppResources.OK, AppResources.CANCEL);
                if (await syncFusionAlert.ShowAsync())
                {
                    ViewModel?.EditDistanceCommand?.Execute(null);
                }
            }
            else
            {
                ViewModel?.EditDistanceCommand?.Execute(null);
            }
        }
    }
}
