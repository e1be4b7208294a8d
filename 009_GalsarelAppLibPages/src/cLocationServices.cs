/*
 * Builds a location-services settings page with a switch and a distance slider that has a bound
 * numeric entry. The switch turns on only once the platform reports a granted location permission,
 * and the slider area is visible only while the switch is on. Taps on the switch go through a
 * transparent button laid over it, so every state change passes through
 * OnLocationServiceSwitchClicked. That handler checks permissions via CheckLocationEnabled and
 * then shows or hides the slider area with ShowLocationIsEnabled, and the same permission check
 * runs each time the page appears. Pressing next packs the switch state and the whole-number
 * distance into a parameter dictionary, logs an event through ICustomApp and hands both to
 * OnActRequest.
 */
using System;
using System.Collections.Generic;
using Galsarel.App.Common;
using Galsarel.App.Common.CustomApp;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Controls.Entries;
using Galsarel.App.LibPages.Commons.Controls.PopUps;
using Galsarel.App.LibPages.Commons.Controls.Switches;
using Galsarel.App.LibPages.Localization;
using Xamarin.Forms;
using Syncfusion.SfRangeSlider.XForms;

namespace Galsarel.App.LibPages
{
    public class cLocationServices : cPageMasterTypeContent, IPageMaster
    {
        readonly LabelActionResultLibPages _lblOpe;
        readonly LabelLibPages _informationLabel;
        /// <summary>
        /// Holds the caption, slider and entry; it starts hidden, and ShowLocationIsEnabled always
        /// sets its visibility opposite to _informationLabel.
        /// </summary>
        readonly Grid _containersSlider;
        /// <summary>
        /// SelectedIndex 0 means off and 1 means on throughout this class; the page starts at 0.
        /// </summary>
        readonly SyncFSwitch _locationServiceSwitch;
        readonly SfRangeSlider _sliderDistance;
        /// <summary>
        /// Resolved at the end of the constructor and used only by OnAppearing and the handlers,
        /// for permission checks, permission prompts and event logging.
        /// </summary>
        readonly ICustomApp _customApp;

        public cLocationServices(enPagesType PagesType)
        {
            Title = AppResources.LOCATION_SERVICES;
            lcPagesType = PagesType;

            _lblOpe = new LabelActionResultLibPages();

            _locationServiceSwitch = new SyncFSwitch
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                SelectedIndex = 0
            };

            // Invisible button sized from the switch's requested size and added after it to the
            // same grid cell, so it is drawn on top and receives the taps. This lets the click
            // handler refuse the change when permission is missing.
            var clickableSwitch = new Button
            {
                HeightRequest = _locationServiceSwitch.HeightRequest,
                WidthRequest = _locationServiceSwitch.WidthRequest,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            clickableSwitch.Clicked += OnLocationServiceSwitchClicked;

            var locationServiceLabel = new LabelLibPages
            {
                Text = AppResources.LOCATION_SERVICE_STRING,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            var gridLabelSwitch = new Grid();
            gridLabelSwitch.Children.Add(locationServiceLabel, 0, 0);
            gridLabelSwitch.Children.Add(_locationServiceSwitch, 1, 0);
            gridLabelSwitch.Children.Add(clickableSwitch, 1, 0);

            // Distance runs from 1 to 100 in whole steps; the slider's initial Value is also the
            // entry's starting text.
            _sliderDistance = new SfRangeSlider
            {
                Maximum = 100,
                Minimum = 1,
                Orientation = Orientation.Horizontal,
                TrackColor = Color.LightGray,
                TrackSelectionColor = Color.LightSeaGreen,
                ShowRange = false,
                ShowValueLabel = false,
                HeightRequest = 40,
                StepFrequency = 1,
                TickPlacement = TickPlacement.BottomRight
            };

            var distanceEntry = new NumericEntry
            {
                Text = _sliderDistance.Value.ToString(),
                Keyboard = Keyboard.Numeric,
                WidthRequest = 50,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions=LayoutOptions.End
            };

            // The entry's Text is bound two-way to the slider's Value, so typing a number moves
            // the slider and dragging the slider rewrites the text.
            distanceEntry.BindingContext = _sliderDistance;

            var bindingRange = new Binding
            {
                Path = "Value",
                Mode = BindingMode.TwoWay
            };

            distanceEntry.SetBinding(Entry.TextProperty, bindingRange);

            // On leaving the entry, empty text is replaced by the current slider value, and a
            // slider value of 0 is raised to 1, the slider's Minimum.
            distanceEntry.Unfocused+= (obj, focusedEventArgs) =>
            {
                if (string.IsNullOrEmpty(distanceEntry.Text))
                {
                    distanceEntry.Text = _sliderDistance.Value.ToString();
                }
                if (_sliderDistance.Value == 0)
                {
                    _sliderDistance.Value = 1;
                }
            };

            var informativeLocationSettings = new LabelLibPages
            {
                Text = AppResources.LOCATION_SERVICE_KM,
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start
            };

            var distanceLayout = new StackLayout()
            {
                Children =
                    {
                        distanceEntry,
                        informativeLocationSettings
                    },
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };

            var describedLabel = new LabelLibPages
            {
                Text = AppResources.LOCATION_DISTANCE_THRESHOLD,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            // The caption sits in row 0 of the star column; row 1 holds the stretching slider and
            // the entry with its unit label in a fixed 80-unit column.
            _containersSlider = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = GridLength.Star},
                    new ColumnDefinition {Width = 80}
                },
                IsVisible = false
            };

            _containersSlider.Children.Add(describedLabel, 0, 0);
            _containersSlider.Children.Add(_sliderDistance, 0, 1);
            _containersSlider.Children.Add(distanceLayout, 1, 1);

            _informationLabel = new LabelLibPages
            {
                Text = AppResources.LOCATION_SERVICES_DESCRIPTION,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var titleLabel = new LabelTitleLibPages
            {
                Text = AppResources.LOCATION_SERVICES,
            };

            var imageOnum3 = new Image
            {
                Source = ImageSource.FromFile("img_account.png"),
            };

            var background = new Image
            {
                Source = ImageSource.FromFile("background.png"),
                Aspect = Aspect.Fill,
            };

            var cmdBack = new DefaultButton(ImageOrientation.IconInLeftSide)
            {
                Source = "img_06.png",
                HorizontalOptions = LayoutOptions.Start
            };
            cmdBack.Clicked += OnBackButtonClicked;

            var cmdNext = new DefaultButton(ImageOrientation.IconInLeftSide)
            {
                Source = "img_07.png",
                HorizontalOptions = LayoutOptions.End
            };
            cmdNext.Clicked += OnNextButtonClick;

            var gridButons = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,

                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
            };

            gridButons.Children.Add(cmdBack, 0, 0);
            gridButons.Children.Add(cmdNext, 1, 0);


            // Top margin is 20 on iOS and 0 on Android and Windows Phone. Fixed spacer rows of 5,
            // 15 and 15 separate auto-sized content, and the star row gives the description label
            // all spare height, pushing the buttons to the bottom.
            var myGrid = new Grid
            {
                Margin = new Thickness(15, Device.OnPlatform(20, 0, 0), 15, 35),
                RowDefinitions =
                {
                    new RowDefinition { Height = 5 },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = 15 },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = 15 },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            myGrid.Children.Add(titleLabel, 0, 1);
            myGrid.Children.Add(imageOnum3, 0, 3);
            myGrid.Children.Add(gridLabelSwitch, 0, 5);
            myGrid.Children.Add(_containersSlider, 0, 6);
            myGrid.Children.Add(_informationLabel, 0, 7);
            myGrid.Children.Add(gridButons, 0, 8);
            // Background and content share one cell; the background is added first so it is drawn
            // behind.
            var mainGrid = new Grid
            {
                Children = {
                  background,
                  myGrid
                }
            };


            Content = mainGrid;

            _customApp = DependencyService.Get<ICustomApp>();
        }

        /// <summary>
        /// A tap while another operation runs is ignored. When the switch is off, it turns on only
        /// if CheckLocationEnabled returns true; activation is then requested and the slider shown.
        /// A false result leaves the reset and the alert done by CheckLocationEnabled. When the
        /// switch is on, it turns off without any request. SetToFalseIsOperationRunning(1000) is
        /// reached on every path once the flag is set.
        /// </summary>
        void OnLocationServiceSwitchClicked(object sender, EventArgs e)
        {
            if (IsOperationRunning)
            {
                return;
            }
            IsOperationRunning = true;
            if (_locationServiceSwitch.SelectedIndex.Equals(0))
            {
                if (CheckLocationEnabled())
                {
                    _locationServiceSwitch.SelectedIndex = 1;
                    OnActRequest(lcPagesType, enPageRequestType.ActivateLocationService);
                    ShowLocationIsEnabled(true);
                }
            }
            else
            {
                _locationServiceSwitch.SelectedIndex = 0;
                ShowLocationIsEnabled(false);
            }
            SetToFalseIsOperationRunning(1000);
        }

        /// <summary>
        /// The result is ignored here, but a missing permission resets the switch to off and raises
        /// the platform prompt each time the page shows.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            CheckLocationEnabled();
        }


        /// <summary>
        /// Sets the switch and slider area from outside, with no permission check and no request
        /// sent.
        /// </summary>
        public void SetLocationService_Toggled(bool isToggled)
        {
            _locationServiceSwitch.SelectedIndex = isToggled ? 1 : 0;
            ShowLocationIsEnabled(isToggled);
        }

        /// <summary>
        /// ResourceManager.GetString gives null for an unknown key, which concatenates as an empty
        /// string, leaving only the message.
        /// </summary>
        public void SetlblOpe(string KeyString, string Message)
        {
            _lblOpe.Text = AppResources.ResourceManager.GetString(KeyString) + Message;
        }

        /// <summary>
        /// A value below 5 asks for confirmation: at 3 the warning appears, and Cancel returns with
        /// the flag cleared and nothing sent. At 5 or more the alert is skipped.
        /// </summary>
        async void OnNextButtonClick(object sender, EventArgs e)
        {
            if (IsOperationRunning)
            {
                return;
            }
            IsOperationRunning = true;

            var parameters = new Dictionary<string, object>();
            if (_sliderDistance.Value < 5)
            {
                var distanceSession = new SyncFusionAlert(AppResources.ALERT_WARNING, AppResources.LOCALIZATION_WARNING_THRESHOLD, AppResources.OK, AppResources.CANCEL);

                if (await distanceSession.ShowAsync() == false)
                {
                    SetToFalseIsOperationRunning(OperationDelay);
                    return;
                }
            }

            // Both keys are always added, so the threshold is sent even when the switch is off;
            // the int cast drops any fraction, e.g. 12.0 becomes 12.
            parameters.Add(cGlobalConst.lccLocationServiceEnabled, _locationServiceSwitch.SelectedIndex.Equals(1));
            //Services Location: sliderValue
            parameters.Add(cGlobalConst.lccLocationServiceThreshold, (int)_sliderDistance.Value);

            // Logs enabled or disabled according to the switch, passing "Commissioning" and an
            // empty string.
            _customApp.FirebaseLogEvent(_locationServiceSwitch.SelectedIndex.Equals(1) ? enFirebaseEvents.LocationServiceEnabled : enFirebaseEvents.LocationServiceDisabled, "Commissioning", "");

            OnActRequest(lcPagesType, enPageRequestType.LocationServiceConfigured, parameters);
            SetToFalseIsOperationRunning(OperationDelay);
        }

        /// <summary>
        /// The keys of the parameters the location service is turned on with.
        /// </summary>
        public static class EnableLocationParameters
        {
            /// <summary>
            /// nameof makes each key equal to its member name, e.g. Accuracy is the string
            /// "Accuracy".
            /// </summary>
            public const string ServiceEnabled = nameof(ServiceEnabled);
            public const string MinimumTravelDistance = nameof(MinimumTravelDistance);
            public const string Accuracy = nameof(Accuracy);
        }

        /// <summary>
        /// The task returned by PopAsync is not awaited.
        /// </summary>
        public void cmdGoBack(bool animated)
        {
            Navigation.PopAsync(animated);
        }

        /// <summary>
        /// PopAsync is not awaited, so SetToFalseIsOperationRunning is called without waiting for
        /// the pop to finish.
        /// </summary>
        void OnBackButtonClicked(object sender, EventArgs e)
        {
            if (IsOperationRunning)
            {
                return;
            }
            IsOperationRunning = true;

            Navigation.PopAsync();
            SetToFalseIsOperationRunning(OperationDelay);
        }

        /// <summary>
        /// Returns true as soon as any entry from AreLocationPermissionsGranted has a true Value.
        /// With a null result or all false, it turns the switch off, hides the slider area and
        /// shows a platform alert. It then returns false without waiting for the user's answer.
        /// </summary>
        bool CheckLocationEnabled()
        {
            var locationPermissionsGranted = _customApp.AreLocationPermissionsGranted();
            if (locationPermissionsGranted != null)
            {
                foreach (var locationPermissionsGrantedStatus in locationPermissionsGranted)
                {
                    if (locationPermissionsGrantedStatus.Value)
                        return true;
                }
            }
            if (_locationServiceSwitch != null)
            {
                _locationServiceSwitch.SelectedIndex = 0;
                ShowLocationIsEnabled(false);
            }
            // iOS gets an informational alert only; platforms other than iOS and Android get no
            // alert.
            if (Device.RuntimePlatform.Equals("iOS"))
            {
                var alert = new SyncFusionAlert(AppResources.PHONE_PERMISSION_TITLE, AppResources.LOCATION_RIGHTS, AppResources.OK);

                alert.Show(false);
            }
            else if (Device.RuntimePlatform.Equals("Android"))
            {
                var messageBody = AppResources.PHONE_LOCATION_PERMISSION;

                // When a rationale should be shown, the message points to settings and OK opens
                // the settings screen; otherwise OK requests the permission directly.
                var shouldShowRationale = _customApp.ShouldShowRequestPermissionRationale(enPhonePermissionTypes.Location);
                if (shouldShowRationale)
                    messageBody = AppResources.PHONE_LOCATION_PERMISSION_SETTINGS;

                var confirmation = new SyncFusionAlert(AppResources.PHONE_PERMISSION_TITLE, messageBody, AppResources.OK);

                confirmation.Show(() =>
                {
                    if (!shouldShowRationale)
                        _customApp.RequestLocationPermission();
                    else
                        _customApp.OpenPermissionSettings();
                });
            }
            return false;
        }

        /// <summary>
        /// Enabled shows the slider area and hides the description; disabled does the reverse.
        /// </summary>
        private void ShowLocationIsEnabled(bool isEnabled)
        {
            if (isEnabled)
            {
                _containersSlider.IsVisible = true;
                _informationLabel.IsVisible = false;
            }
            else
            {
                _containersSlider.IsVisible = false;
                _informationLabel.IsVisible = true;
            }
        }
    }

}
