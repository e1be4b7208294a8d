/*
 * Builds a thermostat settings screen entirely in code and connects it to a view model. The
 * constructor resolves the view model from Bootstrapper and makes it the BindingContext. It then
 * stacks the controls in a thirteen-row grid inside a padded scroll view, over a full-screen
 * background image, and binds each control to view model properties and commands. The IsConnected
 * bindable property mirrors the view model's IsConnected; when it changes, it dims the
 * connection-dependent controls and disables the interactive ones. Deleting the device and
 * switching between heating and cooling both go through confirmation alerts. Their handlers are
 * attached in OnAppearing and detached in OnDisappearing.
 */
using System;
using Galsarel.App.Common;
using Galsarel.App.Common.Helpers;
using Galsarel.App.LibPages.Commons.Controls.PopUps;
using Galsarel.App.LibPages.Commons.Infrastructure;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.ViewModel;
using Galsarel.App.LibPages.Commons.Controls;
using Xamarin.Forms;

namespace Galsarel.App.LibPages
{
    /// <summary>
    /// Settings thermostat view.
    /// </summary>
    public class SettingsThermostatView : ViewBase
    {
        /// <summary>
        /// The is connected property.
        /// </summary>
        public static readonly BindableProperty IsConnectedProperty =
            BindableProperty.Create(nameof(IsConnected), typeof(bool), typeof(SettingsThermostatView), true,
                BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => { ((SettingsThermostatView)bindable).IsConnectedChanged(); });

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:Galsarel.App.LibPages.SettingsThermostatView"/> is connected.
        /// </summary>
        /// <value><c>true</c> if is connected; otherwise, <c>false</c>.</value>
        public bool IsConnected
        {
            get => (bool)GetValue(IsConnectedProperty);
            set => SetValue(IsConnectedProperty, value);
        }

        /// <summary>
        /// The thermostat display button.
        /// </summary>
        readonly ButtonNavigateLibPages _thermostatDisplayButton;

        /// <summary>
        /// The advanced settings button.
        /// </summary>
        readonly ButtonNavigateLibPages _advancedSettingsButton;

        /// <summary>
        /// The delete device button.
        /// </summary>
        readonly ButtonNavigateLibPages _deleteDeviceButton;

        /// <summary>
        /// The device button.
        /// </summary>
        readonly ButtonNavigateLibPages _deviceButton;

        /// <summary>
        /// The switcher lock interface.
        /// </summary>
        readonly Switch _switcherLockInterface;

        /// <summary>
        /// The heating toggle button.
        /// </summary>
        readonly ToggleButton _isHeating;

        /// <summary>
        /// The cooling toggle button.
        /// </summary>
        readonly ToggleButton _isCooling;

        /// <summary>
        /// The title.
        /// </summary>
        readonly LabelLibPages _title;

        /// <summary>
        /// The thermo mode title.
        /// </summary>
        readonly LabelLibPages _thermoModeTitle;

        /// <summary>
        /// The home name editor.
        /// </summary>
        readonly EntryLibPages _homeNameEdit;

        /// <summary>
        /// The OK button.
        /// </summary>
        readonly ImageButton _homeNameOkButton;

        /// <summary>
        /// The home name
        /// </summary>
        readonly LabelLibPages _homeName;

        /// <summary>
        /// The keyboard helper.
        /// </summary>
        readonly IKeyboardHelper _keyboardHelper;

        /// <summary>
        /// The view model
        /// </summary>
        SettingsThermostatViewModel _viewModel;

        /// <inheritdoc />
        public SettingsThermostatView()
        {
            // Resolved once here; the name button's Clicked handler uses it to hide the keyboard
            // when leaving edit mode.
            _keyboardHelper = DependencyService.Get<IKeyboardHelper>();
            // The view model is also kept in _viewModel so the alert handlers can run its
            // commands. BindingContext is set before any SetBinding call, so each binding below
            // resolves against this view model as soon as it is created.
            BindingContext = _viewModel = Bootstrapper.InstanceOf<SettingsThermostatViewModel>();

            Title = AppResources.SWIPEMENU_SETTINGS;


            _title = new LabelLibPages
            {
                AutomationId = "houseNameId",
                Text = AppResources.SETTINGS_THERMOSTAT_NAME,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };


            // The star column gives the name label or editor all the width left over after the
            // auto column, which is sized to the 40 by 40 button.
            var homeNameGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition() { Width = GridLength.Auto }
                }
            };
            _homeName = new LabelLibPages
            {
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            _homeName.SetBinding(Label.TextProperty, new Binding("ThermostatName"));
            // NegationConverter inverts IsInEditNameMode, so the read-only label shows only while
            // not editing, the opposite of the editor's visibility binding.
            _homeName.SetBinding(IsVisibleProperty, new Binding("IsInEditNameMode", converter: new NegationConverter()));

            _homeNameOkButton = new ImageButton
            {
                Source = "img_04.png",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.End,
                HeightRequest = 40,
                WidthRequest = 40
            };

            // This binding to EditButtonImage takes over from the Source set in the initializer,
            // so the icon follows the view model's edit state.
            _homeNameOkButton.SetBinding(ImageButton.SourceProperty, new Binding("EditButtonImage"));
            _homeNameOkButton.SetBinding(ImageButton.ClickCommandProperty, new Binding("EditNameCommand"));
            // The lambda reads _homeNameEdit only at click time, so it does not matter that the
            // field is assigned further down the constructor. It checks IsInEditNameMode as it
            // stands when the event runs: outside edit mode it focuses the editor, and in edit
            // mode it hides the keyboard. If the BindingContext is not a
            // SettingsThermostatViewModel, it does nothing.
            _homeNameOkButton.Clicked += (sender, args) =>
            {
                if (!(BindingContext is SettingsThermostatViewModel viewModel)) return;
                if (!viewModel.IsInEditNameMode)
                {
                    _homeNameEdit.Focus();
                }
                else
                {
                    _keyboardHelper.HideKeyboard();
                }
            };

            _homeNameEdit = new EntryLibPages
            {
                BackgroundColor = BelsavoColor.Gray20,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                HeightRequest = 40,
                MaxLenght = 40,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // TwoWay writes the typed text back to ThermostatName, which is the same property the
            // read-only label displays, so the label shows the edited name after editing ends.
            _homeNameEdit.SetBinding(Entry.TextProperty, new Binding("ThermostatName", BindingMode.TwoWay));
            _homeNameEdit.SetBinding(IsVisibleProperty, new Binding("IsInEditNameMode"));
            // Besides edit mode, the editor also needs UserCanChangeAddress to be true before it
            // accepts input.
            _homeNameEdit.SetBinding(IsEnabledProperty, new Binding("UserCanChangeAddress"));

            homeNameGrid.Children.Add(_homeName, 0, 0);
            // The label and the editor share cell (0,0). Their opposite visibility bindings on
            // IsInEditNameMode keep only one of them on screen at a time.
            homeNameGrid.Children.Add(_homeNameEdit, 0, 0);
            homeNameGrid.Children.Add(_homeNameOkButton, 1, 0);

            var line = new BoxView { HeightRequest = 2, BackgroundColor = BelsavoColor.White80 };
            _thermoModeTitle = new LabelLibPages
            {
                AutomationId = "thermoModeTitleId",
                Text = AppResources.THERMOSTAT_WORKING_MODE,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            // The constructor argument is ColorToggleMode.Color, but the object initializer runs
            // after the constructor, so ColorMode ends up as Image and the on/off image sources
            // apply. A HeightRequest or WidthRequest of -1 is the Xamarin.Forms unset value, so
            // the size comes from the layout.
            _isHeating = new ToggleButton(ColorToggleMode.Color)
            {
                ColorMode = ColorToggleMode.Image,
                OnColorSource = "option_on.png",
                OffColorSource = "option_off.png",
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                HeightRequest = -1,
                WidthRequest = -1,
                IsRadio = true,
                ImageWidthRequest = 30,
                ImageHeightRequest = 20,
                Orientation = ImageOrientation.Left,
                AutomationId = "imgOptTerm1Ok",
                Text = AppResources.WIZARD_SETTEMPERATURE_PROGRAM_HEATING
            };

            // TwoWay lets a tap on the toggle write IsHeating back to the view model, while
            // changes in the view model update the toggle's state.
            _isHeating.SetBinding(ToggleButton.ToggledProperty, new Binding("IsHeating", BindingMode.TwoWay));

            _isCooling = new ToggleButton(ColorToggleMode.Color)
            {
                ColorMode = ColorToggleMode.Image,
                OnColorSource = "option_on.png",
                OffColorSource = "option_off.png",
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                HeightRequest = -1,
                WidthRequest = -1,
                IsRadio = true,
                ImageWidthRequest = 30,
                ImageHeightRequest = 20,
                Orientation = ImageOrientation.Left,
                AutomationId = "imgOptTerm2",
                Text = AppResources.WIZARD_SETTEMPERATURE_PROGRAM_COOLING
            };

            _isCooling.SetBinding(ToggleButton.ToggledProperty, new Binding("IsCooling", BindingMode.TwoWay));

            var isHeatingGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill
            };

            // The grid declares no columns, so columns 0 and 1 are created implicitly with star
            // width, and the two toggles split the row evenly.
            isHeatingGrid.Children.Add(_isHeating, 0, 0);
            isHeatingGrid.Children.Add(_isCooling, 1, 0);


            var toggleSmartStart = new Switch
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            var smartStartTitleLabel = new LabelLibPages
            {
                AutomationId = "startContainerTitleId",
                Text = AppResources.SMART_START.ToUpper(),
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            var smartStartGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill
            };

            smartStartGrid.Children.Add(smartStartTitleLabel, 0, 0);
            smartStartGrid.Children.Add(toggleSmartStart, 1, 0);


            var line2 = new BoxView { HeightRequest = 2, BackgroundColor = BelsavoColor.White80 };


            // Kept as a field so IsConnectedChanged can dim and disable it together with the other
            // interactive controls.
            _switcherLockInterface = new Switch
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            var lockInterfaceLabel = new LabelLibPages
            {
                AutomationId = "lockInterfaceTitleId",
                Text = AppResources.LOCK_TOUCH_INTERFACE.ToUpper(),
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            var lockInterfaceGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill
            };

            lockInterfaceGrid.Children.Add(lockInterfaceLabel, 0, 0);
            lockInterfaceGrid.Children.Add(_switcherLockInterface, 1, 0);




            // Navigation is wired by binding ClickCommand to a view model command rather than by
            // handling an event in this class.
            _thermostatDisplayButton = new ButtonNavigateLibPages(AppResources.THERMOSTAT_DISPLAY, string.Empty, string.Empty);
            _thermostatDisplayButton.SetBinding(ButtonNavigateLibPages.ClickCommandProperty,
                new Binding("ThermostatDisplayCommand"));

            // A local rather than a field, so IsConnectedChanged leaves its opacity unchanged.
            var wifiSettingsButton = new ButtonNavigateLibPages(AppResources.WI_FI_SETTINGS, string.Empty, string.Empty);
            wifiSettingsButton.SetBinding(ButtonNavigateLibPages.ClickCommandProperty,
                new Binding("WiFiSettingsCommand"));


            _advancedSettingsButton = new ButtonNavigateLibPages(AppResources.ADVANCED_SETTINGS, string.Empty, string.Empty);
            _advancedSettingsButton.SetBinding(ButtonNavigateLibPages.ClickCommandProperty,
                new Binding("AdvancedSettingsCommand"));

            _deviceButton = new ButtonNavigateLibPages(AppResources.BUTTON_DEVICE_UPGRADE_LP, string.Empty, string.Empty);
            _deviceButton.SetBinding(ButtonNavigateLibPages.ClickCommandProperty, new Binding("DeviceCommand"));
            // IsUpdateAvailable drives the red dot on the device button.
            _deviceButton.SetBinding(ButtonNavigateLibPages.IsRedDotVisibleProperty, new Binding("IsUpdateAvailable"));

            // No command is bound here. Taps reach DeleteDeviceCommand through the Click
            // subscription made in OnAppearing, which asks for confirmation before the view model
            // acts.
            _deleteDeviceButton =
                new ButtonNavigateLibPages(AppResources.REMOVE_THERMOSTAT, string.Empty, "img_basket.png")
                {
                    BackgroundColor = BelsavoColor.Red
                };

            var deviceNotConnected = new LabelLibPages
            {
                Text = AppResources.DEVICE_NOT_CONNECTED,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            // Binds to the view model's IsConnected directly, not to this view's property, and
            // NegationConverter shows the notice only when that value is false.
            deviceNotConnected.SetBinding(IsVisibleProperty, new Binding("IsConnected", converter: new NegationConverter()));

            var spaceDevice = new BoxView { HeightRequest = 2, BackgroundColor = BelsavoColor.White80 };
            // Uses the same negated binding, so this separator appears and disappears together
            // with the not-connected notice.
            spaceDevice.SetBinding(IsVisibleProperty, new Binding("IsConnected", converter: new NegationConverter()));

            var content = new Grid
            {
                RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition { Height = GridLength.Auto }, //0 - Nome casa
                        new RowDefinition {Height = GridLength.Auto}, //1 - Griglia casa
                        new RowDefinition {Height = GridLength.Auto}, //2 - Linea
                        new RowDefinition {Height = GridLength.Auto}, //3 - Titolo modo
                        new RowDefinition {Height = GridLength.Auto}, //4 - Grid modo
                        new RowDefinition {Height = GridLength.Auto}, //5 - Line
                        new RowDefinition { Height = GridLength.Auto }, //6 - Termostato
                        new RowDefinition { Height = GridLength.Auto }, //7 - Avanzate
                        new RowDefinition { Height = GridLength.Auto }, //8 - Wifi
                        new RowDefinition { Height = GridLength.Auto }, //9 - Device
                        new RowDefinition { Height = GridLength.Auto }, //10 - Line
                        new RowDefinition { Height = GridLength.Auto }, //11 - Device disconnesso
                        new RowDefinition { Height = GridLength.Auto }, //12 - Elimina
                    }
            };


            // Every child sits in column 0 at the row index given by the second argument, matching
            // the row list above. All rows are Auto, so each row takes the height of its content.
            content.Children.Add(_title, 0, 0);
            content.Children.Add(homeNameGrid, 0, 1);
            content.Children.Add(line, 0, 2);
            content.Children.Add(_thermoModeTitle, 0, 3);
            content.Children.Add(isHeatingGrid, 0, 4);
            content.Children.Add(line2, 0, 5);
            content.Children.Add(_thermostatDisplayButton, 0, 6);
            content.Children.Add(_advancedSettingsButton, 0, 7);
            content.Children.Add(wifiSettingsButton, 0, 8);
            content.Children.Add(_deviceButton, 0, 9);
            content.Children.Add(spaceDevice, 0, 10);
            content.Children.Add(deviceNotConnected, 0, 11);
            content.Children.Add(_deleteDeviceButton, 0, 12);



            // The 16-unit padding on every side keeps the grid's content off the screen edges.
            var view = new ScrollView
            {
                Padding = new Thickness(16, 16, 16, 16),
                Content = content
            };

            // Both children use the proportional rectangle (0,0,1,1) with AbsoluteLayoutFlags.All,
            // so each one fills the whole layout. The background image is added first, which
            // places it beneath the scroll view.
            Content = new AbsoluteLayout
            {
                Children =
                {
                    {
                         new Image {
                             Source= ImageSource.FromFile("background.png"),
                             Aspect =  Aspect.AspectFill,
                         },
                         new Rectangle (0,0,1,1),
                         AbsoluteLayoutFlags.All
                    },
                    {
                         view,
                         new Rectangle (0,0,1,1),
                         AbsoluteLayoutFlags.All
                    },
                }
            };

            // Set last, after every field has been assigned, so a false value arriving here dims
            // and disables fully built controls. The Binding has no mode, so it uses the
            // property's declared default, TwoWay.
            SetBinding(IsConnectedProperty, new Binding("IsConnected"));
        }

        /// <summary>
        /// Determines whether this instance is connected changed.
        /// </summary>
        void IsConnectedChanged()
        {
            // The null checks let this callback run without failing even if it fires before the
            // constructor has assigned the fields.
            if (_title != null)
                _title.Opacity = GetOpacity(IsConnected);
            if (_thermoModeTitle != null)
                _thermoModeTitle.Opacity = GetOpacity(IsConnected);
            if (_thermostatDisplayButton != null)
                _thermostatDisplayButton.Opacity = GetOpacity(IsConnected);
            if (_advancedSettingsButton != null)
                _advancedSettingsButton.Opacity = GetOpacity(IsConnected);
            if (_deviceButton != null)
                _deviceButton.Opacity = GetOpacity(IsConnected);
            // The labels and navigation buttons above are only dimmed. The lock switch, the mode
            // toggles and the name controls below are also disabled, so they cannot be changed
            // while IsConnected is false.
            if (_switcherLockInterface != null)
            {
                _switcherLockInterface.Opacity = GetOpacity(IsConnected);
                _switcherLockInterface.IsEnabled = IsConnected;
            }
            if (_isHeating != null)
            {
                _isHeating.Opacity = GetOpacity(IsConnected);
                _isHeating.IsEnabled = IsConnected;
            }
            if (_isCooling != null)
            {
                _isCooling.Opacity = GetOpacity(IsConnected);
                _isCooling.IsEnabled = IsConnected;
            }
            if (_homeNameOkButton != null)
            {
                _homeNameOkButton.Opacity = GetOpacity(IsConnected);
                _homeNameOkButton.IsEnabled = IsConnected;
            }
            if (_homeName != null)
            {
                _homeName.Opacity = GetOpacity(IsConnected);
                _homeName.IsEnabled = IsConnected;
            }
            if (_homeNameEdit != null)
            {
                _homeNameEdit.Opacity = GetOpacity(IsConnected);
                _homeNameEdit.IsEnabled = IsConnected;
            }
        }

        private static double GetOpacity(bool value)
        {
            // Example: IsConnected true gives 1, which is fully opaque, and false gives 0.5, which
            // draws the control at half opacity.
            return value ? 1 : 0.5;
        }

        /// <summary>
        /// Deletes the device command.
        /// </summary>
        /// <returns>The device command.</returns>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private async void DeleteDeviceCommand(object sender, EventArgs e)
        {
            // IsOperationRunning comes from ViewBase. A second tap while the first confirmation is
            // still open returns here, so no second alert is stacked.
            if (IsOperationRunning)
            {
                return;
            }

            // The flag is set before awaiting the alert, so the guard above is already active
            // during the whole dialog.
            IsOperationRunning = true;

            var alert = new SyncFusionAlert(AppResources.CONFIRM_DELETE_GATEWAY,
                AppResources.CONFIRM_DELETE_GATEWAY_QUESTION,
                AppResources.ACCEPT_LP,
                AppResources.CANCEL);
            var response = await alert.ShowAsync();
            if (response)
            {
                // Runs only on a true response. The null-conditional calls make this a no-op if
                // there is no view model or no command.
                _viewModel?.DeleteDeviceCommand?.Execute(null);
            }

            // Reached on both the accept and the cancel paths, so the flag is always handed back
            // for reset, with 1000 passed to SetToFalseIsOperationRunning.
            SetToFalseIsOperationRunning(1000);
        }

        /// <summary>
        /// Changes the thermostat mode command.
        /// </summary>
        /// <returns>The thermostat mode command.</returns>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private async void ChangeThermostatModeCommand(object sender, EventArgs e)
        {
            // Unlike the delete handler, this one has no IsOperationRunning guard. The message
            // joins two resource strings with a single space.
            var alert = new SyncFusionAlert(AppResources.CONFIRM_DELETE,
                AppResources.CHANGE_MODE_QUESTION + " " + AppResources.MODIFICATIONS_ON_PLANT,
                AppResources.CONFIRM_DELETE,
                AppResources.CANCEL);

            var response = await alert.ShowAsync();

            if (response)
            {
                // A true response runs the accept command. Any other result runs the decline
                // command, so the view model is told about either outcome.
                _viewModel?.ChangeThermostatModeCommandAccept?.Execute(null);
            }
            else
            {
                _viewModel?.ChangeThermostatModeCommandDecline?.Execute(null);
            }
        }

        /// <summary>
        /// Ons the appearing.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Drops focus from the name editor each time the page appears.
            _homeNameEdit.Unfocus();
            // Subscribing here and unsubscribing in OnDisappearing keeps to one Click handler per
            // appearance, so paired appear and disappear cycles do not stack handlers.
            _deleteDeviceButton.Click += DeleteDeviceCommand;

            // The two mode toggles share one handler, so a click on either one raises the same
            // confirmation alert.
            _isHeating.Clicked += ChangeThermostatModeCommand;
            _isCooling.Clicked += ChangeThermostatModeCommand;

        }

        /// <summary>
        /// Ons the disappearing.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Removes exactly the handlers added in OnAppearing, so a hidden page no longer shows
            // alerts or runs view model commands from these buttons.
            _deleteDeviceButton.Click -= DeleteDeviceCommand;

            _isHeating.Clicked -= ChangeThermostatModeCommand;
            _isCooling.Clicked -= ChangeThermostatModeCommand;
        }

    }
}
