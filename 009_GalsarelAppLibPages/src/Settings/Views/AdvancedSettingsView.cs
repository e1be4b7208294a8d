/*
 * Builds a thermostat settings page whose options appear as buttons, each opening a Syncfusion
 * picker dialog, and writes the user's choices back into AdvancedSettingsViewModel. The
 * constructor lays out titles, buttons and separators in a 35-row grid. It binds each button's
 * text to a view-model property and wires each button to open its picker with the current value
 * preselected. Pickers exist only while the page is visible: OnAppearing creates them in reserved
 * grid rows, and OnDisappearing closes, unhooks, removes and disposes them, so every click handler
 * first checks its picker for null. OK handlers wait 200 ms, copy the selection into the view
 * model and close the dialog, while a calibration area switches three grids' visibility from
 * CalibrationSteps.
 */
using Syncfusion.SfPicker.XForms;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.Commons;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Controls.Pickers;
using Galsarel.App.LibPages.Commons.Converters;
using Galsarel.App.LibPages.Commons.Infrastructure;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Settings.ViewModels;
using Galsarel.App.LibPages.ViewModel;
using Xamarin.Forms;
using Utils = Galsarel.App.Common.Thermostat.Utils;

namespace Galsarel.App.LibPages.Settings.Views
{
    /// <summary>
    /// Page built entirely in code; every string-path binding below resolves against the view model
    /// set as BindingContext in the constructor.
    /// </summary>
    public class AdvancedSettingsView : ViewBase
    {
        /// <summary>
        /// Resolved once in the constructor; the click and OK handlers read and write its
        /// properties directly instead of going through bindings.
        /// </summary>
        private readonly AdvancedSettingsViewModel _vm;

        /// <summary>
        /// All eight picker fields are null whenever the page is not showing: OnAppearing fills
        /// them, and OnDisappearing disposes them and clears them through their ref parameters.
        /// </summary>
        private SyncFPicker _heatingHysteresisPicker;

        private SyncFPicker _coolingHysteresisPicker;

        /// <summary>
        /// Temperature pickers take a three-part selection: integer, decimal separator, tenth. The
        /// click handlers fill it, and OnTemperaturePickerOkButtonClicked reads it back.
        /// </summary>
        private SyncFTemperaturePicker _heatingProtectionPicker;

        private SyncFTemperaturePicker _coolingProtectionPicker;

        private SyncFTemperaturePicker _calibrationPicker;

        private SyncFPicker _temperatureFormatPicker;

        private SyncFPicker _beepPicker;

        private SyncFPicker _vibrationPicker;

        /// <summary>
        /// Kept as a field because the calibration picker is added to and removed from this grid
        /// rather than _contentGrid.
        /// </summary>
        private readonly Grid _calibrationInProgressGrid;

        /// <summary>
        /// Main layout grid and also the parent that the hysteresis, protection, format, beep and
        /// vibration pickers are added to and removed from.
        /// </summary>
        private readonly Grid _contentGrid;

        public AdvancedSettingsView()
        {
            // nameof below yields only the property name, such as "SelectedHeatingSystemMode", so
            // those bindings work because this instance becomes the BindingContext that children
            // inherit.
            _vm = Bootstrapper.InstanceOf<AdvancedSettingsViewModel>();
            BindingContext = _vm;
            Title = AppResources.SWIPEMENU_SETTINGS;
            BackgroundImage = "background.png";

            LabelLibPages heatingSystemTypeTitle = new LabelLibPages
            {
                AutomationId = "heatingSystemTypeTitle",
                Text = AppResources.Heating_Hysteresis,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            DefaultButton heatingSystemButton = new DefaultButton(ImageOrientation.Right)
            {
                HeightRequest = 60,
                WidthRequest = 200,
                BackgroundColor = BelsavoColor.Gray60,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 30,
                TextColor = Color.White
            };

            // The text follows SelectedHeatingSystemMode; when the picker's OK handler sets that
            // property, the binding refreshes the button.
            heatingSystemButton.SetBinding(DefaultButton.TextProperty, new Binding(nameof(_vm.SelectedHeatingSystemMode)));
            heatingSystemButton.Clicked += (s, e) =>
            {
                // The picker is null before OnAppearing and after OnDisappearing, so a click at
                // those times does nothing.
                if (_heatingHysteresisPicker != null)
                {
                    // Preselects the current value so the dialog opens on it rather than on the
                    // first entry.
                    _heatingHysteresisPicker.SelectedItem = _vm.SelectedHeatingSystemMode;
                    // When the picker reports that its ItemsSource is about to change, the
                    // selection is moved back to index 0.
                    _heatingHysteresisPicker.PropertyChanging += (sender, args) =>
                    {
                        if (sender is SfPicker picker && string.Equals(args?.PropertyName, nameof(SfPicker.ItemsSource)))
                        {
                            picker.SelectedIndex = 0;
                        }
                    };
                    // The picker is opened last, after its selection has been set.
                    _heatingHysteresisPicker.IsOpen = true;
                }
            };

            // Thin 2-unit separator; each one sits in the Auto row that follows a picker row.
            BoxView heatingSystemSeparator = new BoxView { HeightRequest = 2, BackgroundColor = BelsavoColor.White80 };

            LabelLibPages coolingSystemTypeTitle = new LabelLibPages
            {
                AutomationId = "calibrationTitle",
                Text = AppResources.Cooling_Hysteresis,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            DefaultButton coolingSystemButton = new DefaultButton(ImageOrientation.Right)
            {
                HeightRequest = 60,
                WidthRequest = 200,
                BackgroundColor = BelsavoColor.Gray60,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 30,
                TextColor = Color.White
            };

            // Same pattern as the heating button, bound to SelectedCoolingSystemMode and driving
            // _coolingHysteresisPicker.
            coolingSystemButton.SetBinding(DefaultButton.TextProperty, new Binding(nameof(_vm.SelectedCoolingSystemMode)));
            coolingSystemButton.Clicked += (s, e) =>
            {
                if (_coolingHysteresisPicker != null)
                {
                    _coolingHysteresisPicker.SelectedItem = _vm.SelectedCoolingSystemMode;
                    _coolingHysteresisPicker.PropertyChanging += (sender, args) =>
                    {
                        if (sender is SfPicker picker && string.Equals(args?.PropertyName, nameof(SfPicker.ItemsSource)))
                        {
                            picker.SelectedIndex = 0;
                        }
                    };
                    _coolingHysteresisPicker.IsOpen = true;
                }
            };

            BoxView coolingSystemSeparator = new BoxView { HeightRequest = 2, BackgroundColor = BelsavoColor.White80 };

            LabelLibPages heatingProtectionTitle = new LabelLibPages
            {
                AutomationId = "houseNameId",
                Text = AppResources.HEATING_PROTECTION_TEMPERATURE,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            DefaultButton heatingProtectionButton = new DefaultButton(ImageOrientation.Right)
            {
                HeightRequest = 60,
                WidthRequest = 200,
                BackgroundColor = BelsavoColor.Gray60,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 30,
                TextColor = Color.White
            };

            // The button shows HeatingProtection as text through SyncFusionDecimalToString, so the
            // decimal is formatted by that converter rather than by default ToString.
            heatingProtectionButton.SetBinding(DefaultButton.TextProperty, new Binding(nameof(_vm.HeatingProtection), converter: new SyncFusionDecimalToString()));

            heatingProtectionButton.Clicked += (s, e) =>
            {
                if (_heatingProtectionPicker != null)
                {
                    // Splits the value into the picker's columns. Math.Floor rounds toward
                    // negative infinity, so 21.5 gives 21 and -0.5 gives -1, not 0.
                    decimal integer = Math.Floor(_vm.HeatingProtection);
                    int decimalPart = Utils.GetDecimalPart(_vm.HeatingProtection);

                    // The three entries line up with the picker's columns: the integer in
                    // invariant culture, the UI culture's decimal separator, then the tenth. The
                    // OK handler reads positions 0 and 2 and skips the separator.
                    _heatingProtectionPicker.SelectedItem = new ObservableCollection<object>()
                    {
                        integer.ToString(CultureInfo.InvariantCulture),
                        CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator,
                        decimalPart.ToString(),
                    };

                    _heatingProtectionPicker.IsOpen = true;
                }
            };

            BoxView heatingProtectionSeparator = new BoxView { HeightRequest = 2, BackgroundColor = BelsavoColor.White80 };

            LabelLibPages coolingProtectionTitle = new LabelLibPages
            {
                AutomationId = "coolingTitle",
                Text = AppResources.COOLING_PROTECTION_TEMPERATURE,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            DefaultButton coolingProtectionButton = new DefaultButton(ImageOrientation.Right)
            {
                HeightRequest = 60,
                WidthRequest = 200,
                BackgroundColor = BelsavoColor.Gray60,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 30,
                TextColor = Color.White
            };

            coolingProtectionButton.SetBinding(DefaultButton.TextProperty, new Binding(nameof(_vm.CoolingProtection), converter: new SyncFusionDecimalToString()));

            coolingProtectionButton.Clicked += (s, e) =>
            {
                if (_coolingProtectionPicker != null)
                {
                    // Same column split as the heating protection button, applied to
                    // CoolingProtection and its own picker.
                    decimal integer = Math.Floor(_vm.CoolingProtection);
                    int decimalPart = Utils.GetDecimalPart(_vm.CoolingProtection);

                    _coolingProtectionPicker.SelectedItem = new ObservableCollection<object>()
                    {
                        integer.ToString(CultureInfo.InvariantCulture),
                        CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator,
                        decimalPart.ToString(),
                    };

                    _coolingProtectionPicker.IsOpen = true;
                }
            };

            BoxView coolingProtectionSeparator = new BoxView { HeightRequest = 2, BackgroundColor = BelsavoColor.White80 };

            LabelLibPages calibrationTitle = new LabelLibPages
            {
                AutomationId = "calibrationTitle",
                Text = AppResources.CALIBRATION_TEMPERATURE,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            #region Grids

            #region CalibrationOffGrid
            LabelLibPages actualTemp = new LabelLibPages
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                AutomationId = "measuredTempNoCalibrationSet",
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };
            // Shows the measured temperature while calibration is off; the calibrated grid has a
            // second label bound to the same property.
            actualTemp.SetBinding(Label.TextProperty, new Binding(nameof(_vm.ThermostatMeasuredTemperature)));

            DefaultButton calibrateButton = new DefaultButton(ImageOrientation.Right)
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Text = AppResources.CALIBRATE_TEMPERATURE.ToUpper(),
                TextColor = Color.Black,
            };

            // The click only runs CalibrateCommand; which calibration grid is visible afterward
            // follows CalibrationSteps through the visibility bindings.
            calibrateButton.SetBinding(DefaultButton.ClickCommandProperty, new Binding(nameof(_vm.CalibrateCommand)));

            // Four star columns in the ratio 1:5:5:1. The outer ones stay empty as side margins,
            // and the label and button sit in columns 1 and 2, each about 5/12 of the width.
            var calibrationOffGrid = new Grid
            {
                AutomationId = "calibrationOffGrid_" + GetHashCode(),
                RowSpacing = 0,
                ColumnSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };
            // All three calibration grids bind IsVisible to the same CalibrationSteps through
            // CalibrationStatusToVisibleConverter. Only the CalibrationGrids parameter differs,
            // which lets the converter decide for each grid.
            calibrationOffGrid.SetBinding(IsVisibleProperty, new Binding(nameof(_vm.CalibrationSteps), mode: BindingMode.OneWay,
                converter: new CalibrationStatusToVisibleConverter(), converterParameter: CalibrationGrids.CalibrationOffGrid));

            calibrationOffGrid.Children.Add(actualTemp, 1, 0);
            calibrationOffGrid.Children.Add(calibrateButton, 2, 0);
            #endregion

            #region CalibrationInProgressGrid
            // Shown in the in-progress grid; its text is SelectedCalibrationValue, and a click
            // opens the calibration picker.
            DefaultButton presetCalibrationDegreesButton = new DefaultButton(ImageOrientation.Right)
            {
                HeightRequest = 60,
                WidthRequest = 200,
                BackgroundColor = BelsavoColor.Gray60,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 30,
                TextColor = Color.White
            };
            presetCalibrationDegreesButton.SetBinding(DefaultButton.TextProperty, new Binding(nameof(_vm.SelectedCalibrationValue), converter: new SyncFusionDecimalToString()));
            presetCalibrationDegreesButton.Clicked += (s, e) =>
            {
                if (_calibrationPicker != null)
                {
                    // Same split as the protection buttons, so a value of -0.5 preselects -1 in
                    // the integer column.
                    decimal integer = Math.Floor(_vm.SelectedCalibrationValue);
                    int decimalPart = Utils.GetDecimalPart(_vm.SelectedCalibrationValue);

                    _calibrationPicker.SelectedItem = new ObservableCollection<object>()
                    {
                        integer.ToString(CultureInfo.InvariantCulture),
                        CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator,
                        decimalPart.ToString(),
                    };

                    _calibrationPicker.IsOpen = true;
                }
            };


            // Shares cell (0,0) with the preset button; HorizontalOptions End keeps it at the
            // right edge while the preset button stays centred.
            ImageButton cancelCalibrationButton = new ImageButton
            {
                WidthRequest = 75,
                HorizontalOptions = LayoutOptions.End,
                AutomationId = "cancelCalibrationButton",
                Source = "img_Cancel.png"
            };
            cancelCalibrationButton.SetBinding(ImageButton.ClickCommandProperty, new Binding(nameof(_vm.CancelCalibrationCommand)));

            // Row 0 holds the two buttons. The 5-unit row 1 stays empty until
            // InitializeTemperaturePickers puts the calibration picker there.
            _calibrationInProgressGrid = new Grid
            {
                AutomationId = "calibrationOffGrid_" + GetHashCode(),
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = GridLength.Auto},
                    new RowDefinition { Height = 5 }
                }
            };
            _calibrationInProgressGrid.SetBinding(IsVisibleProperty, new Binding(nameof(_vm.CalibrationSteps), mode: BindingMode.OneWay,
                converter: new CalibrationStatusToVisibleConverter(), converterParameter: CalibrationGrids.CalibrationInProgressGrid));
            _calibrationInProgressGrid.Children.Add(presetCalibrationDegreesButton, 0, 0);
            // Both children occupy cell (0,0); where they overlap, the later one is drawn above
            // the earlier.
            _calibrationInProgressGrid.Children.Add(cancelCalibrationButton, 0, 0);
            #endregion

            #region CalibrationOnGrid
            LabelLibPages measuredTempTitle = new LabelLibPages
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                AutomationId = "measuredTempTitle",
                Text = AppResources.MEASURED,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            LabelLibPages calibratedTempTitle = new LabelLibPages
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                AutomationId = "calibratedTempTitle",
                Text = AppResources.CALIBRATED,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            LabelLibPages actualTempInCalibrationOnGrid = new LabelLibPages
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                AutomationId = "measuredTemp",
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            // Same measured-temperature binding as the calibration-off label, so the value shows
            // in whichever of the two grids is visible.
            actualTempInCalibrationOnGrid.SetBinding(Label.TextProperty, new Binding(nameof(_vm.ThermostatMeasuredTemperature)));

            LabelLibPages calibrationValue = new LabelLibPages
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                AutomationId = "calibratedTemp",
                Text = AppResources.CALIBRATED,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            // This binding replaces the placeholder Text set above with PresetCalibrationDegrees.
            calibrationValue.SetBinding(Label.TextProperty, new Binding(nameof(_vm.PresetCalibrationDegrees)));

            ImageButton deleteCalibrationButton = new ImageButton
            {
                AutomationId = "deleteCalibration",
                Source = "img_basket.png"
            };
            deleteCalibrationButton.SetBinding(ImageButton.ClickCommandProperty, new Binding(nameof(_vm.DeleteCalibrationCommand)));
            Grid.SetRowSpan(deleteCalibrationButton, 2);

            // Two Auto rows (titles, then values) and columns in the ratio 4:4:2: measured on the
            // left, calibrated in the middle, delete on the right.
            var calibrationOnGrid = new Grid
            {
                AutomationId = "calibrationOffGrid_" + GetHashCode(),
                RowSpacing = 0,
                ColumnSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = GridLength.Auto},
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }
                }
            };

            calibrationOnGrid.SetBinding(IsVisibleProperty, new Binding(nameof(_vm.CalibrationSteps), mode: BindingMode.OneWay,
                converter: new CalibrationStatusToVisibleConverter(), converterParameter: CalibrationGrids.CalibrationOnGrid));
            calibrationOnGrid.Children.Add(measuredTempTitle, 0, 0);
            calibrationOnGrid.Children.Add(calibratedTempTitle, 1, 0);
            calibrationOnGrid.Children.Add(actualTempInCalibrationOnGrid, 0, 1);
            calibrationOnGrid.Children.Add(calibrationValue, 1, 1);
            calibrationOnGrid.Children.Add(deleteCalibrationButton, 2, 1);
            #endregion

            // Stacks the three calibration grids in a single cell of _contentGrid. Hidden children
            // take no room in a StackLayout, so only visible grids affect the height.
            var calibrationStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children =
                {
                    calibrationOffGrid,
                    _calibrationInProgressGrid,
                    calibrationOnGrid
                }
            };
            #endregion

            BoxView temperatureFormatSeparator = new BoxView { HeightRequest = 2, BackgroundColor = BelsavoColor.White80 };

            LabelLibPages temperatureFormatTitle = new LabelLibPages
            {
                AutomationId = "temperatureFormat",
                Text = AppResources.TEMPERATURE_FORMAT,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            DefaultButton temperatureFormatButton = new DefaultButton(ImageOrientation.Right)
            {
                HeightRequest = 60,
                WidthRequest = 200,
                BackgroundColor = BelsavoColor.Gray60,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 30,
                TextColor = Color.White
            };

            // Format, beep and vibration buttons follow the hysteresis pattern without the
            // ItemsSource hook: bind the text, preselect the current value, open the picker.
            temperatureFormatButton.SetBinding(DefaultButton.TextProperty, new Binding(nameof(_vm.SelectedTemperatureFormat)));
            temperatureFormatButton.Clicked += (s, e) =>
            {
                if (_temperatureFormatPicker != null)
                {
                    _temperatureFormatPicker.SelectedItem = _vm.SelectedTemperatureFormat;
                    _temperatureFormatPicker.IsOpen = true;
                }
            };

            BoxView beepStatusSeparator = new BoxView { HeightRequest = 2, BackgroundColor = BelsavoColor.White80 };

            LabelLibPages beepStatusTitle = new LabelLibPages
            {
                AutomationId = "beepStatusFormat",
                Text = AppResources.BEEP_STATUS,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            DefaultButton beepStatusButton = new DefaultButton(ImageOrientation.Right)
            {
                HeightRequest = 60,
                WidthRequest = 200,
                BackgroundColor = BelsavoColor.Gray60,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 30,
                TextColor = Color.White
            };
            beepStatusButton.SetBinding(DefaultButton.TextProperty, new Binding(nameof(_vm.SelectedBeepStatus)));
            beepStatusButton.Clicked += (s, e) =>
            {
                if (_beepPicker != null)
                {
                    _beepPicker.SelectedItem = _vm.SelectedBeepStatus;
                    _beepPicker.IsOpen = true;
                }
            };

            BoxView vibrationStatusSeparator = new BoxView { HeightRequest = 2, BackgroundColor = BelsavoColor.White80 };

            LabelLibPages vibrationStatusTitle = new LabelLibPages
            {
                AutomationId = "vibrationStatusFormat",
                Text = AppResources.VIBRATION_STATUS,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            DefaultButton vibrationStatusButton = new DefaultButton(ImageOrientation.Right)
            {
                HeightRequest = 60,
                WidthRequest = 200,
                BackgroundColor = BelsavoColor.Gray60,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 30,
                TextColor = Color.White
            };

            vibrationStatusButton.SetBinding(DefaultButton.TextProperty, new Binding(nameof(_vm.SelectedVibrationStatus)));
            vibrationStatusButton.Clicked += (s, e) =>
            {
                if (_vibrationPicker != null)
                {
                    _vibrationPicker.SelectedItem = _vm.SelectedVibrationStatus;
                    _vibrationPicker.IsOpen = true;
                }
            };

            BoxView headerSeparator = new BoxView { HeightRequest = 2, BackgroundColor = BelsavoColor.White80 };

            // The page-level OK runs OkCommand; the pickers' own OK buttons only update single
            // view-model properties.
            DefaultButton okButton = new DefaultButton(ImageOrientation.Right)
            {
                AutomationId = "cmdNext",
                FullSize = true,
                Source = "img_04.png",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 0, 35)
            };
            okButton.SetBinding(DefaultButton.ClickCommandProperty, new Binding(nameof(_vm.OkCommand)));

            // There are 35 rows. The fixed 5-unit rows at indices 2, 6, 10, 14, 21, 25 and 29 stay
            // empty here and receive the dialog pickers in OnAppearing, each right under the
            // button that opens it. Rows 30 to 32 receive no children.
            _contentGrid = new Grid
            {
                Margin = new Thickness(15, 15, 15, 0),
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(5) },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(5) },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(5) },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(5) },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(5) },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(5) },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(5) },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            // Children are placed by row index, not in the order they are added; the hysteresis
            // buttons, for example, are added later into rows 1 and 5. Read by row, each setting
            // is title, button, picker row, separator.
            _contentGrid.Children.Add(heatingSystemTypeTitle, 0, 0);
            _contentGrid.Children.Add(heatingSystemSeparator, 0, 3);
            _contentGrid.Children.Add(coolingSystemTypeTitle, 0, 4);
            _contentGrid.Children.Add(coolingSystemSeparator, 0, 7);
            _contentGrid.Children.Add(heatingProtectionTitle, 0, 8);
            _contentGrid.Children.Add(heatingProtectionButton, 0, 9);
            _contentGrid.Children.Add(heatingProtectionSeparator, 0, 11);
            _contentGrid.Children.Add(coolingProtectionTitle, 0, 12);
            _contentGrid.Children.Add(coolingProtectionButton, 0, 13);
            _contentGrid.Children.Add(coolingProtectionSeparator, 0, 15);
            _contentGrid.Children.Add(calibrationTitle, 0, 16);
            _contentGrid.Children.Add(calibrationStack, 0, 17);
            _contentGrid.Children.Add(temperatureFormatSeparator, 0, 18);
            _contentGrid.Children.Add(temperatureFormatTitle, 0, 19);
            _contentGrid.Children.Add(coolingSystemButton, 0, 5);
            _contentGrid.Children.Add(heatingSystemButton, 0, 1);
            _contentGrid.Children.Add(temperatureFormatButton, 0, 20);
            _contentGrid.Children.Add(beepStatusSeparator, 0, 22);
            _contentGrid.Children.Add(beepStatusTitle, 0, 23);
            _contentGrid.Children.Add(beepStatusButton, 0, 24);
            _contentGrid.Children.Add(vibrationStatusSeparator, 0, 26);
            _contentGrid.Children.Add(vibrationStatusTitle, 0, 27);
            _contentGrid.Children.Add(vibrationStatusButton, 0, 28);
            _contentGrid.Children.Add(headerSeparator, 0, 33);
            _contentGrid.Children.Add(okButton, 0, 34);

            // The ScrollView lets the tall grid scroll when it is higher than the page.
            var contentLayout = new ScrollView { Content = _contentGrid };

            // Children of a Grid without rows or columns share one cell, and later children draw
            // on top, so the stretched background image lies behind the scrolling content.
            Content = new Grid
            {
                Children = {
                     new Image{ Source = ImageSource.FromFile("background.png"), Aspect = Aspect.Fill},

                    contentLayout
                }
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Pickers are created here rather than in the constructor, so each visit gets new ones
            // after OnDisappearing disposed the previous set. The null checks in the initializers
            // stop a repeated OnAppearing from adding duplicates.
            InitializeAllPickers();
            InitializeTemperaturePickers();
        }

        protected override void OnDisappearing()
        {
            // Each picker is closed, unhooked, removed from the grid it was added to, disposed and
            // nulled. The calibration picker has to be removed from _calibrationInProgressGrid,
            // its actual parent.
            base.OnDisappearing();
            DisposePicker(ref _heatingHysteresisPicker, _contentGrid);
            DisposePicker(ref _coolingHysteresisPicker, _contentGrid);
            DisposePicker(ref _temperatureFormatPicker, _contentGrid);
            DisposePicker(ref _beepPicker, _contentGrid);
            DisposePicker(ref _vibrationPicker, _contentGrid);

            DisposeTemperaturePicker(ref _heatingProtectionPicker, _contentGrid);
            DisposeTemperaturePicker(ref _coolingProtectionPicker, _contentGrid);
            DisposeTemperaturePicker(ref _calibrationPicker, _calibrationInProgressGrid);
        }

        /// <summary>
        /// Hysteresis pickers loop (enableLooping true); format, beep and vibration pickers do not.
        /// The last argument is the reserved 5-unit row under each button.
        /// </summary>
        private void InitializeAllPickers()
        {
            InitializePicker(
                ref _heatingHysteresisPicker,
                PickerType.HeatingHysteresis,
                AppResources.Heating_Hysteresis,
                nameof(_vm.SystemModeValues),
                nameof(_vm.SelectedHeatingSystemMode),
                true,
                _contentGrid,
                2);

            InitializePicker(
                ref _coolingHysteresisPicker,
                PickerType.CoolingHysteresis,
                AppResources.Cooling_Hysteresis,
                nameof(_vm.SystemModeValues),
                nameof(_vm.SelectedCoolingSystemMode),
                true,
                _contentGrid,
                6);

            InitializePicker(
                ref _temperatureFormatPicker,
                PickerType.TemperatureFormat,
                AppResources.TEMPERATURE_FORMAT,
                nameof(_vm.TemperatureFormatItems),
                nameof(_vm.SelectedTemperatureFormat),
                false,
                _contentGrid,
                21);

            InitializePicker(
                ref _beepPicker,
                PickerType.Beep,
                AppResources.BEEP_STATUS,
                nameof(_vm.BeepStatusItems),
                nameof(_vm.SelectedBeepStatus),
                false,
                _contentGrid,
                25);

            InitializePicker(
                ref _vibrationPicker,
                PickerType.Vibration,
                AppResources.VIBRATION_STATUS,
                nameof(_vm.VibrationStatusItems),
                nameof(_vm.SelectedVibrationStatus),
                false,
                _contentGrid,
                29);
        }

        private void InitializeTemperaturePickers()
        {
            // The protection pickers go into _contentGrid rows 10 and 14; the calibration picker
            // goes into row 1 of _calibrationInProgressGrid, below the preset button.
            InitializeTemperaturePicker(
                ref _heatingProtectionPicker,
                PickerType.HeatingProtection,
                AppResources.HEATING_PROTECTION_TEMPERATURE,
                nameof(_vm.HeatingTemperatureItems),
                _contentGrid,
                10);

            InitializeTemperaturePicker(
                ref _coolingProtectionPicker,
                PickerType.CoolingProtection,
                AppResources.COOLING_PROTECTION_TEMPERATURE,
                nameof(_vm.CoolingTemperatureItems),
                _contentGrid,
                14);

            InitializeTemperaturePicker(
                ref _calibrationPicker,
                PickerType.Calibration,
                AppResources.CALIBRATION_TEMPERATURE,
                nameof(_vm.CalibrationItems),
                _calibrationInProgressGrid,
                1);
        }

        /// <summary>
        /// Creates the picker only when the field is null. The ref parameter writes the new
        /// instance back into the caller's field, so later click handlers find it.
        /// </summary>
        private void InitializeTemperaturePicker(
            ref SyncFTemperaturePicker picker,
            PickerType pickerType,
            string headerText,
            string itemsSource,
            Grid grid,
            int gridPosition)
        {
            if (picker == null)
            {
                picker = new SyncFTemperaturePicker(PickerMode.Dialog, pickerType)
                {
                    HeaderText = headerText,
                };
                // The ItemsSource path resolves against the view model once the picker joins the
                // grid and inherits its BindingContext.
                picker.SetBinding(SyncFPicker.ItemsSourceProperty, new Binding(itemsSource));

                // Looping is turned off for a protection picker whose item list has exactly one
                // entry. A null list leaves looping unchanged, because a null Count never equals
                // 1.
                if ((_vm.CoolingTemperatureItems?.Count == 1 && pickerType == PickerType.CoolingProtection)
                    || (_vm.HeatingTemperatureItems?.Count == 1 && pickerType == PickerType.HeatingProtection))
                {
                    picker.EnableLooping = false;
                }

                // These are the same handlers DisposeTemperaturePicker unsubscribes, so
                // subscription and removal must name matching methods.
                picker.CustomOkButtonClicked += OnTemperaturePickerOkButtonClicked;
                picker.CustomCancelButtonClicked += OnPickerCancelButtonClicked;

                grid.Children.Add(picker, 0, gridPosition);
            }
        }

        /// <summary>
        /// Same create-once pattern as InitializeTemperaturePicker, for single-column pickers whose
        /// looping is chosen by the caller.
        /// </summary>
        private void InitializePicker(
            ref SyncFPicker picker,
            PickerType pickerType,
            string headerText,
            string itemsSource,
            string selectedItem,
            bool enableLooping,
            Grid grid,
            int gridPosition)
        {
            if (picker == null)
            {
                picker = new SyncFPicker(PickerMode.Dialog, pickerType)
                {
                    HeaderText = headerText,
                    EnableLooping = enableLooping
                };

                if (_vm.CoolingTemperatureItems.Count == 1 && pickerType == PickerType.CoolingProtection ||
                    _vm.HeatingTemperatureItems.Count == 1 && pickerType == PickerType.HeatingProtection)
                {
                    picker.EnableLooping = false;
                }

                // With OneWay, the list flows only from the view model to the picker; the user's
                // choice returns only through OnPickerOkButtonClicked.
                picker.SetBinding(SyncFPicker.ItemsSourceProperty, new Binding(itemsSource, mode: BindingMode.OneWay));
                picker.CustomOkButtonClicked += OnPickerOkButtonClicked;
                picker.CustomCancelButtonClicked += OnPickerCancelButtonClicked;

                grid.Children.Add(picker, 0, gridPosition);
            }
        }

        /// <summary>
        /// Closes the dialog, unhooks the handlers and detaches the picker from its grid, then
        /// disposes it. Nulling the field last makes OnAppearing build a new picker and makes click
        /// handlers skip.
        /// </summary>
        private void DisposePicker(ref SyncFPicker picker, Grid grid)
        {
            if (picker != null)
            {
                picker.IsOpen = false;
                picker.CustomOkButtonClicked -= OnPickerOkButtonClicked;
                picker.CustomCancelButtonClicked -= OnPickerCancelButtonClicked;
                grid.Children.Remove(picker);
                picker.Dispose();
                picker = null;
            }
        }

        /// <summary>
        /// Same teardown order as DisposePicker, removing the temperature-specific OK handler.
        /// </summary>
        private void DisposeTemperaturePicker(ref SyncFTemperaturePicker picker, Grid grid)
        {
            if (picker != null)
            {
                picker.IsOpen = false;
                picker.CustomOkButtonClicked -= OnTemperaturePickerOkButtonClicked;
                picker.CustomCancelButtonClicked -= OnPickerCancelButtonClicked;
                grid.Children.Remove(picker);
                picker.Dispose();
                picker = null;
            }
        }

        /// <summary>
        /// Handles OK for the three temperature pickers. The work runs once after 200 ms, because
        /// returning false from the callback stops Device.StartTimer from repeating.
        /// </summary>
        private void OnTemperaturePickerOkButtonClicked(object sender, ButtonSelectionChangedEventArgs e)
        {
            Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
            {
                if (sender is SyncFTemperaturePicker temperaturePicker)
                {
                    // Position 0 is the integer column and position 2 the tenth. If NewValue is
                    // null, both strings are null, fullTemp is just the separator, parsing fails
                    // and nothing is written, but the dialog still closes.
                    string integerTempValue = e.NewValue?[0]?.ToString();
                    string decimalTempValue = e.NewValue?[2]?.ToString();

                    // For example, "21" and "5" become "21,5" under a culture that uses a comma.
                    // Parsing with the UI culture reads that as 21.5.
                    string fullTemp =
                        $"{integerTempValue}{CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator}{decimalTempValue}";

                    switch (temperaturePicker.PickerType)
                    {
                        case PickerType.HeatingProtection:
                            // NumberStyles.Number accepts the culture's decimal separator, as in
                            // the example above. If parsing fails, HeatingProtection keeps its
                            // previous value.
                            if (decimal.TryParse(fullTemp, NumberStyles.Number, CultureInfo.CurrentUICulture, out var heatingProtInDecimal))
                            {
                                _vm.HeatingProtection = heatingProtInDecimal;
                            }

                            break;
                        case PickerType.CoolingProtection:
                            if (decimal.TryParse(fullTemp, NumberStyles.Number, CultureInfo.CurrentUICulture, out var coolingProtInDecimal))
                            {
                                _vm.CoolingProtection = coolingProtInDecimal;
                            }
                            break;
                        case PickerType.Calibration:
                            // The columns hold Math.Floor of the value and its positive tenth (-0.5 is
                            // "-1" and "5"), so they are added, not joined as text.
                            if (decimal.TryParse(integerTempValue, out var calibrationInt) && int.TryParse(decimalTempValue, out var calibrationTenth))
                            {
                                // For "2" and "3" this gives 2 + 3/10 = 2.3; the integer column is
                                // parsed with decimal.TryParse under the current culture.
                                _vm.SelectedCalibrationValue = calibrationInt + calibrationTenth / 10m;
                            }
                            break;
                    }

                    // Closing happens for every picker type, whether or not parsing succeeded.
                    temperaturePicker.IsOpen = false;
                }

                return false;
            });
        }

        private void OnPickerOkButtonClicked(object sender, ButtonSelectionChangedEventArgs e)
        {
            // Same single-shot 200 ms deferral as the temperature handler, returning false so the
            // timer fires only once.
            Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
            {
                if (sender is SyncFPicker picker)
                {
                    SetPickerSelection(picker);
                    picker.IsOpen = false;
                }

                return false;
            });
        }

        /// <summary>
        /// Maps the picker's type to one view-model property. SelectedItem is cast with as, so a
        /// non-string selection writes null, and any other PickerType leaves the view model
        /// untouched.
        /// </summary>
        private void SetPickerSelection(SyncFPicker picker)
        {
            switch (picker.PickerType)
            {
                case PickerType.HeatingHysteresis:
                    _vm.SelectedHeatingSystemMode = picker?.SelectedItem as string;
                    break;
                case PickerType.CoolingHysteresis:
                    _vm.SelectedCoolingSystemMode = picker?.SelectedItem as string;
                    break;
                case PickerType.TemperatureFormat:
                    _vm.SelectedTemperatureFormat = picker?.SelectedItem as string;
                    break;
                case PickerType.Beep:
                    _vm.SelectedBeepStatus = picker?.SelectedItem as string;
                    break;
                case PickerType.Vibration:
                    _vm.SelectedVibrationStatus = picker?.SelectedItem as string;
                    break;
            }
        }

        /// <summary>
        /// Shared by both picker kinds; it closes the dialog immediately, with no delay, and writes
        /// nothing back to the view model.
        /// </summary>
        private void OnPickerCancelButtonClicked(object sender, EventArgs e)
        {
            if (sender is SfPicker picker)
            {
                picker.IsOpen = false;
            }
        }
    }
}
