/*
 * Builds one wizard page where the user picks home, away and night temperatures for either heating
 * or cooling, and pushes each choice into a view model resolved from the Autofac container. A
 * two-state switch is two-way bound to HeatingEnabled, and that flag drives which of each paired
 * heating/cooling button and picker is visible. Tapping a temperature button preloads the matching
 * picker with the current value split into integer, separator and fractional columns, then opens
 * it. On OK, the picker's selection is joined back into a decimal and written to the view-model
 * property chosen by the picker's PickerType. The six pickers exist only between OnAppearing,
 * which creates them, and OnDisappearing, which unhooks, removes and disposes them.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using Autofac;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.DeviceManager.Thermostat;
using Galsarel.App.LibPages.Commons;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Controls.Pickers;
using Galsarel.App.LibPages.Commons.Converters;
using Galsarel.App.LibPages.Commons.Infrastructure;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.ViewModel;
using Galsarel.App.LibPages.Wizard.ViewModels;
using Syncfusion.SfPicker.XForms;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Wizard.Views
{
    /// <summary>
    /// The page keeps all its controls in code; every displayed value comes from bindings on the
    /// view model, and only the pickers are created and destroyed outside the constructor.
    /// </summary>
    public class SetTemperatureProgramView : ViewBase
    {
        /// <summary>
        /// Resolved once in the constructor and used both as the BindingContext and directly by the
        /// click and OK handlers, so both paths read and write the same instance.
        /// </summary>
        private readonly SetTemperatureProgramViewModel _vm;

        // Declare bindings texts
        private const string HeatingEnabled = "HeatingEnabled";
        /// <summary>
        /// The ...Items paths are used as ItemsSource bindings for the pickers; each string has to
        /// match a view-model property name exactly, because a wrong path leaves the binding
        /// silently empty instead of failing at compile time.
        /// </summary>
        private const string HeatHomeTemperatureItems = "HeatHomeTemperatureItems";
        private const string HeatAwayTemperatureItems = "HeatAwayTemperatureItems";
        private const string HeatNightTemperatureItems = "HeatNightTemperatureItems";
        private const string CoolHomeTemperatureItems = "CoolHomeTemperatureItems";
        private const string CoolAwayTemperatureItems = "CoolAwayTemperatureItems";
        private const string CoolNightTemperatureItems = "CoolNightTemperatureItems";
        /// <summary>
        /// These paths feed the button texts; the OK handler writes to the same view-model
        /// properties directly rather than through these strings.
        /// </summary>
        private const string HeatAwayTemperature = "HeatAwayTemperature";
        private const string CoolAwayTemperature = "CoolAwayTemperature";
        private const string HeatHomeTemperature = "HeatHomeTemperature";
        private const string CoolHomeTemperature = "CoolHomeTemperature";
        private const string HeatNightTemperature = "HeatNightTemperature";
        private const string CoolNightTemperature = "CoolNightTemperature";

        /// <summary>
        /// Kept as a field so the picker Opened and Closed handlers can turn IsSwitchingEnabled off
        /// and back on.
        /// </summary>
        private readonly DefaultSwitch _defaultSwitch;

        // Declare pickers
        private SyncFTemperaturePicker _heatingInPicker;

        /// <summary>
        /// All six picker fields are null until InitializeAllPickers runs in OnAppearing and are
        /// reset to null in OnDisappearing, which is why every click handler checks for null first.
        /// </summary>
        private SyncFTemperaturePicker _heatingOutPicker;

        private SyncFTemperaturePicker _heatingNightPicker;

        private SyncFTemperaturePicker _coolingInPicker;

        private SyncFTemperaturePicker _coolingOutPicker;

        private SyncFTemperaturePicker _coolingNightPicker;

        // Declare contentgrid
        private readonly Grid _contentGrid;

        public SetTemperatureProgramView()
        {
            // The view model comes from the shared container rather than being constructed here,
            // so its dependencies are supplied by the registrations in Bootstrapper.
            this._vm = Bootstrapper.Instance.Container.Resolve<SetTemperatureProgramViewModel>();
            // Set before any SetBinding call below, so each binding resolves against this view
            // model as soon as it is created.
            this.BindingContext = this._vm;

            this.Title = AppResources.WIZARD_THERMOSTAT_PROGRAMS;
            this.BackgroundImage = "background.png";

            var title = new LabelLibPages
                    {
                        Text = AppResources.TITLE_WIZARD_SETTEMPERATURE,
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        FontAttributes = FontAttributes.Bold
                    };

            this._defaultSwitch = new DefaultSwitch
                            {
                                AutomationId = "defaultSwitch",
                                TextFirst = string.Empty,
                                TextSecond = string.Empty,
                                ImageFirst = "icon_heating_on.png",
                                ImageSecond = "cooling.png"
                            };
            // TwoWay means toggling the switch writes HeatingEnabled back, which in turn flips the
            // IsVisible bindings of every heating and cooling button and picker.
            this._defaultSwitch.SetBinding(DefaultSwitch.FirstEnabledProperty, new Binding(HeatingEnabled, BindingMode.TwoWay));

            var awayText = new LabelLibPages
                    {
                        Text = AppResources.WIZARD_SETTEMPERATURE_PROGRAM_AWAY,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    };

            // Away heating button; it shares grid row 3 with the away cooling button, and only the
            // visibility bindings keep them from overlapping on screen.
            var heatOut = new DefaultButton(ImageOrientation.ImageRight)
            {
                HeightRequest = 60,
                WidthRequest = 200,
                BackgroundColor = ThermoColor.HeatFuoriCasa,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 30,
                TextColor = Color.White
            };
            // The decimal value is turned into button text by SyncFusionDecimalToString.
            heatOut.SetBinding(DefaultButton.TextProperty, new Binding(HeatAwayTemperature, BindingMode.Default, new SyncFusionDecimalToString()));
            // Heating controls bind IsVisible straight to HeatingEnabled, while the cooling
            // counterparts pass the same flag through NegationConverter.
            heatOut.SetBinding(IsVisibleProperty, new Binding(HeatingEnabled));
            heatOut.Clicked += (s, e) =>
            {
                // The picker is null when the page has not appeared yet or has already
                // disappeared; in that case the tap does nothing.
                if (this._heatingOutPicker != null)
                {
                    // Math.Floor keeps only the whole part of the value, for example 21.5 gives
                    // 21, which ToString renders as "21" for the first picker column.
                    decimal value = Math.Floor(this._vm.HeatAwayTemperature); // value before comma
                    int afterComma = Utils.GetDecimalPart(_vm.HeatAwayTemperature); // value after comma
                    // The three entries must follow the picker's column order (integer, separator,
                    // fractional) so the wheel lands on the current value; the separator here
                    // comes from CurrentUICulture.
                    this._heatingOutPicker.SelectedItem = new ObservableCollection<object>()
                    {
                        value.ToString(),
                        CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator,
                        afterComma.ToString()
                    };

                    // Opening is done last, after SelectedItem is set, so the dialog shows the
                    // preloaded value.
                    this._heatingOutPicker.IsOpen = true;
                }
            };

            var coolOut = new DefaultButton(ImageOrientation.ImageRight)
            {
                HeightRequest = 60,
                WidthRequest = 200,
                BackgroundColor = ThermoColor.CoolFuoriCasa,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 30,
                TextColor = Color.White
            };
            coolOut.SetBinding(DefaultButton.TextProperty, new Binding(CoolAwayTemperature, BindingMode.Default, new SyncFusionDecimalToString()));
            // Bound to the same HeatingEnabled flag through NegationConverter, so visibility of
            // this button is the converter's result rather than the raw flag.
            coolOut.SetBinding(IsVisibleProperty, new Binding(HeatingEnabled, BindingMode.Default, new NegationConverter()));
            coolOut.Clicked += (s, e) =>
            {
                if (this._coolingOutPicker != null)
                {
                    decimal value = Math.Floor(this._vm.CoolAwayTemperature); // value before comma
                    int afterComma = Utils.GetDecimalPart(_vm.CoolAwayTemperature); // value after comma
                    this._coolingOutPicker.SelectedItem = new ObservableCollection<object>()
                    {
                        value.ToString(),
                        CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator,
                        afterComma.ToString()
                    };

                    this._coolingOutPicker.IsOpen = true;
                }
            };

            var homeText = new LabelLibPages
                               {
                                   Text = AppResources.WIZARD_SETTEMPERATURE_PROGRAM_HOME,
                                   VerticalOptions = LayoutOptions.CenterAndExpand,
                                   HorizontalOptions = LayoutOptions.CenterAndExpand,
                                   FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                               };

            // Home heating button; same layout, preload-and-open pattern as the away buttons, but
            // backed by HeatHomeTemperature and the home picker.
            var heatIn = new DefaultButton(ImageOrientation.ImageRight)
            {
                HeightRequest = 60,
                WidthRequest = 200,
                BackgroundColor = ThermoColor.HeatGiorno,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 30,
                TextColor = Color.White
            };
            heatIn.SetBinding(DefaultButton.TextProperty, new Binding(HeatHomeTemperature, BindingMode.Default, new SyncFusionDecimalToString()));
            heatIn.SetBinding(IsVisibleProperty, new Binding(HeatingEnabled));
            heatIn.Clicked += (s, e) =>
            {
                if (this._heatingInPicker != null)
                {
                    decimal value = Math.Floor(this._vm.HeatHomeTemperature); // value before comma
                    int afterComma = Utils.GetDecimalPart(_vm.HeatHomeTemperature); // value after comma
                    this._heatingInPicker.SelectedItem = new ObservableCollection<object>()
                    {
                        value.ToString(),
                        CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator,
                        afterComma.ToString()
                    };

                    this._heatingInPicker.IsOpen = true;
                }
            };

            // Home cooling button, placed in the same cell as the home heating button (row 6).
            var coolIn = new DefaultButton(ImageOrientation.ImageRight)
            {
                HeightRequest = 60,
                WidthRequest = 200,
                BackgroundColor = ThermoColor.CoolGiorno,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 30,
                TextColor = Color.White
            };
            coolIn.SetBinding(DefaultButton.TextProperty, new Binding(CoolHomeTemperature, BindingMode.Default, new SyncFusionDecimalToString()));
            coolIn.SetBinding(IsVisibleProperty, new Binding(HeatingEnabled, BindingMode.Default, new NegationConverter()));
            coolIn.Clicked += (s, e) =>
            {
                if (this._coolingInPicker != null)
                {
                    decimal value = Math.Floor(this._vm.CoolHomeTemperature); // value before comma
                    int afterComma = Utils.GetDecimalPart(_vm.CoolHomeTemperature); // value after comma
                    this._coolingInPicker.SelectedItem = new ObservableCollection<object>()
                    {
                        value.ToString(),
                        CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator,
                        afterComma.ToString()
                    };

                    this._coolingInPicker.IsOpen = true;
                }
            };

            var nightText = new LabelLibPages
                    {
                        Text = AppResources.WIZARD_SETTEMPERATURE_PROGRAM_NIGHT,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                    };

            // Night heating button; follows the same pattern, reading HeatNightTemperature and
            // opening the night heating picker.
            var heatNight = new DefaultButton(ImageOrientation.ImageRight)
            {
                HeightRequest = 60,
                WidthRequest = 200,
                BackgroundColor = ThermoColor.HeatNotte,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 30,
                TextColor = Color.White
            };
            heatNight.SetBinding(DefaultButton.TextProperty, new Binding(HeatNightTemperature, BindingMode.Default, new SyncFusionDecimalToString()));
            heatNight.SetBinding(IsVisibleProperty, new Binding(HeatingEnabled));
            heatNight.Clicked += (s, e) =>
            {
                if (this._heatingNightPicker != null)
                {
                    decimal value = Math.Floor(this._vm.HeatNightTemperature); // value before comma
                    int afterComma = Utils.GetDecimalPart(_vm.HeatNightTemperature); // value after comma
                    this._heatingNightPicker.SelectedItem = new ObservableCollection<object>()
                    {
                        value.ToString(),
                        CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator,
                        afterComma.ToString()
                    };

                    this._heatingNightPicker.IsOpen = true;
                }
            };

            // Night cooling button, sharing row 9 with the night heating button.
            var coolNight = new DefaultButton(ImageOrientation.ImageRight)
            {
                HeightRequest = 60,
                WidthRequest = 200,
                BackgroundColor = ThermoColor.CoolNotte,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 30,
                TextColor = Color.White
            };
            coolNight.SetBinding(DefaultButton.TextProperty, new Binding(CoolNightTemperature, BindingMode.Default, new SyncFusionDecimalToString()));
            coolNight.SetBinding(IsVisibleProperty, new Binding(HeatingEnabled, BindingMode.Default, new NegationConverter()));
            coolNight.Clicked += (s, e) =>
            {
                if (this._coolingNightPicker != null)
                {
                    decimal value = Math.Floor(this._vm.CoolNightTemperature); // value before comma
                    int afterComma = Utils.GetDecimalPart(_vm.CoolNightTemperature); // value after comma
                    this._coolingNightPicker.SelectedItem = new ObservableCollection<object>()
                    {
                        value.ToString(),
                        CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator,
                        afterComma.ToString()
                    };

                    this._coolingNightPicker.IsOpen = true;
                }
            };

            var buttonBack = new DefaultButton(ImageOrientation.ImageRight)
            {
                FullSize = true,
                AutomationId = "cmdBack",
                Source = "img_06.png",
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 0, 0, 35)
            };
            // nameof yields "BackCommand", so renaming the command property on the view model
            // updates this binding path too.
            buttonBack.SetBinding(DefaultButton.ClickCommandProperty, new Binding($"{nameof(this._vm.BackCommand)}"));

            var buttonNext = new DefaultButton(ImageOrientation.ImageRight)
            {
                FullSize = true,
                AutomationId = "cmdNext",
                Source = "img_07.png",
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 0, 35)
            };
            buttonNext.SetBinding(DefaultButton.ClickCommandProperty, new Binding($"{nameof(this._vm.NextCommand)}"));

            // Added first to the outer grid, so the scroll view added after it is drawn on top and
            // the image fills the page behind the scrolling content.
            var backgroundImage = new Image
            {
                Source = ImageSource.FromFile("background.png"),
                Aspect = Aspect.Fill
            };

            // Two equal Star columns split the width in half, with Back aligned to the start of
            // the left half and Next to the end of the right half.
            var bottomButtonsLayout = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            bottomButtonsLayout.Children.Add(buttonBack, 0, 0);
            bottomButtonsLayout.Children.Add(buttonNext, 1, 0);

            // Thirteen rows: title, switch, then for each of away, home and night a label row, a
            // button row and a 5-unit spacer row; row 11 is the only Star row and row 12 holds the
            // bottom buttons.
            this._contentGrid = new Grid
            {
                Margin = new Thickness(15, 15, 15, 0),
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition
                    {
                        // A fixed 40-unit row keeps the title at a constant height regardless of
                        // font size.
                        Height = new GridLength(40, GridUnitType.Absolute)
                    },
                    new RowDefinition
                    {
                        Height = GridLength.Auto
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(40, GridUnitType.Absolute)
                    },
                    new RowDefinition
                    {
                        Height = GridLength.Auto
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(5, GridUnitType.Absolute)
                    },
                    new RowDefinition
                    {
                        Height = GridLength.Auto
                    },
                    new RowDefinition
                    {
                        Height = GridLength.Auto
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(5, GridUnitType.Absolute)
                    },
                    new RowDefinition
                    {
                        Height = GridLength.Auto
                    },
                    new RowDefinition
                    {
                        Height = GridLength.Auto
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(5, GridUnitType.Absolute)
                    },
                    new RowDefinition
                    {
                        Height = GridLength.Star
                    },
                    new RowDefinition
                    {
                        Height = GridLength.Auto
                    }
                }

            };

            // Everything sits in column 0, since the grid declares no columns of its own.
            this._contentGrid.Children.Add(title, 0, 0);
            this._contentGrid.Children.Add(this._defaultSwitch, 0, 1);

            // Rows 4, 7 and 10 are left empty here; they are the spacer rows that
            // InitializeAllPickers later fills with the away, home and night pickers.
            this._contentGrid.Children.Add(awayText, 0, 2);
            this._contentGrid.Children.Add(heatOut, 0, 3);
            // Added to the same cell as heatOut; the two stay apart only because their IsVisible
            // bindings differ.
            this._contentGrid.Children.Add(coolOut, 0, 3);

            this._contentGrid.Children.Add(homeText, 0, 5);
            this._contentGrid.Children.Add(heatIn, 0, 6);
            this._contentGrid.Children.Add(coolIn, 0, 6);

            this._contentGrid.Children.Add(nightText, 0, 8);
            this._contentGrid.Children.Add(heatNight, 0, 9);
            this._contentGrid.Children.Add(coolNight, 0, 9);

            // Row 12 is the last row, below the Star row 11, so the navigation buttons come after
            // all temperature controls.
            this._contentGrid.Children.Add(bottomButtonsLayout, 0, 12);

            // Wrapping the grid in a ScrollView lets the content scroll on screens too short for
            // all rows.
            var scrollContainer = new ScrollView { Content = this._contentGrid };
            this.Content = new Grid
            {
                Children =
                {
                    backgroundImage,
                    scrollContainer
                }
            };
        }

        /// <summary>
        /// On appearing event binds the item sources with pickers.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Pickers are built on every appearance because OnDisappearing disposes them; the null
            // check inside InitializeTemperaturePicker stops duplicates if OnAppearing runs again
            // without a disappearance in between.
            this.InitializeAllPickers();
        }

        /// <summary>
        /// On Disappearing event makes picker dispose as null.
        /// </summary>
        protected override void OnDisappearing()
        {
            // Each DisposePicker call takes the field by ref so it can set it back to null, which
            // lets the next OnAppearing recreate it.
            base.OnDisappearing();

            // Call to dispose all pickers.
            this.DisposePicker(ref this._heatingOutPicker);
            // Order of disposal does not matter here; each call touches only its own picker and
            // the shared content grid.
            this.DisposePicker(ref this._coolingOutPicker);
            this.DisposePicker(ref this._heatingInPicker);
            this.DisposePicker(ref this._coolingInPicker);
            this.DisposePicker(ref this._heatingNightPicker);
            this.DisposePicker(ref this._coolingNightPicker);
        }

        private void InitializeAllPickers()
        {
            // Each picker goes into the grid row given by the last number (4 away, 7 home, 10
            // night); heating pickers get no converter, so their visibility follows HeatingEnabled
            // directly.
            this.InitializeTemperaturePicker(ref this._heatingOutPicker, PickerType.HeatingOut, AppResources.WIZARD_SETTEMPERATURE_PROGRAM_AWAY, HeatAwayTemperatureItems, 4);
            // Cooling pickers pass NegationConverter, matching the visibility rule of the cooling
            // buttons in the same section.
            this.InitializeTemperaturePicker(ref this._coolingOutPicker, PickerType.CoolingOut, AppResources.WIZARD_SETTEMPERATURE_PROGRAM_AWAY, CoolAwayTemperatureItems, 4, new NegationConverter());
            this.InitializeTemperaturePicker(ref this._heatingInPicker, PickerType.HeatingIn, AppResources.WIZARD_SETTEMPERATURE_PROGRAM_HOME, HeatHomeTemperatureItems, 7);
            this.InitializeTemperaturePicker(ref this._coolingInPicker, PickerType.CoolingIn, AppResources.WIZARD_SETTEMPERATURE_PROGRAM_HOME, CoolHomeTemperatureItems, 7, new NegationConverter());
            this.InitializeTemperaturePicker(ref this._heatingNightPicker, PickerType.HeatingNight, AppResources.WIZARD_SETTEMPERATURE_PROGRAM_NIGHT, HeatNightTemperatureItems, 10);
            this.InitializeTemperaturePicker(ref this._coolingNightPicker, PickerType.CoolingNight, AppResources.WIZARD_SETTEMPERATURE_PROGRAM_NIGHT, CoolNightTemperatureItems, 10, new NegationConverter());
        }

        /// <summary>
        /// The ref parameter lets this method store the new picker in the caller's field;
        /// itemsSource is a binding path, not a collection, and gridPosition is the content-grid
        /// row.
        /// </summary>
        private void InitializeTemperaturePicker(ref SyncFTemperaturePicker picker, PickerType pickerType, string headerText, string itemsSource, int gridPosition, IValueConverter valueConverter = null)
        {
            // A non-null picker is left as it is, so calling this again before disposal adds
            // nothing to the grid and subscribes no second set of handlers.
            if (picker == null)
            {
                // Creates the picker
                picker = new SyncFTemperaturePicker(PickerMode.Dialog, pickerType)
                {
                    HeaderText = headerText
                };

                // Binds the ItemsSource
                picker.SetBinding(Syncfusion.SfPicker.XForms.SfPicker.ItemsSourceProperty, new Binding(itemsSource, BindingMode.OneWay));

                // If there is only one item, it has to be disabled the looping
                if (this._vm.HeatAwayTemperatureItems?.Count == 1 ||
                    this._vm.HeatHomeTemperatureItems?.Count == 1 || 
                    this._vm.HeatNightTemperatureItems?.Count == 1 || 
                    this._vm.CoolNightTemperatureItems?.Count == 1 ||
                    this._vm.CoolAwayTemperatureItems?.Count == 1 || 
                    this._vm.CoolHomeTemperatureItems?.Count == 1)
                {
                    // The check above looks at all six item collections, not only the one this
                    // picker binds; a null collection makes its ?.Count == 1 test false, so
                    // looping stays enabled unless some collection has exactly one item.
                    picker.EnableLooping = false;
                }

                // A null valueConverter leaves the binding as a plain pass-through of
                // HeatingEnabled.
                picker.SetBinding(IsVisibleProperty, new Binding(HeatingEnabled, BindingMode.Default, valueConverter));
                // These four subscriptions are undone one for one in DisposePicker.
                picker.CustomOkButtonClicked += this.OnTemperaturePickerOkButtonClicked;
                picker.CustomCancelButtonClicked += this.OnPickerCancelButtonClicked;
                picker.Opened += this.OnPicker_Opened;
                picker.Closed += this.OnPicker_Closed;
                // Adds the picker in the Grid (view)
                this._contentGrid.Children.Add(picker, 0, gridPosition);
            }
        }

        /// <summary>
        /// Undoes InitializeTemperaturePicker in reverse: close the dialog, detach handlers, remove
        /// from the grid, dispose, then clear the caller's field through ref.
        /// </summary>
        private void DisposePicker(ref SyncFTemperaturePicker picker)
        {
            if (picker != null)
            {
                // Closed before teardown so the dialog is not left on screen for a picker that is
                // about to be disposed.
                picker.IsOpen = false;

                // Disposes binded events
                picker.CustomOkButtonClicked -= this.OnTemperaturePickerOkButtonClicked;
                // Detaching drops the picker's references to this view's handler methods before
                // the picker is disposed.
                picker.CustomCancelButtonClicked -= this.OnPickerCancelButtonClicked;
                picker.Opened -= this.OnPicker_Opened;
                picker.Closed -= this.OnPicker_Closed;

                // Removes the picker from the ContentGrid
                this._contentGrid.Children.Remove(picker);

                // Dispose the picker and set as null.
                picker.Dispose();
                // Clearing the field is what makes the null checks in the click handlers and in
                // InitializeTemperaturePicker work after the page disappears.
                picker = null;
            }
        }

        /// <summary>
        /// Shared by all six pickers; the sender's PickerType decides which view-model property
        /// receives the value.
        /// </summary>
        private void OnTemperaturePickerOkButtonClicked(object sender, ButtonSelectionChangedEventArgs e)
        {
            // The work runs once after a 200 ms delay, because the callback returns false, which
            // stops the timer after its first tick.
            Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
            {
                // If the sender is not a SyncFTemperaturePicker nothing is written and the picker
                // is not closed by this handler.
                var picker = sender as SyncFTemperaturePicker;
                if (picker != null)
                {
                    var arg1 = e.NewValue;
                    // The picker columns are integer part, separator, fractional part, so indexes
                    // 0 and 2 are joined with the current culture's separator; for example 21,
                    // ",", 5 gives "21,5". decimal.TryParse reads with the current culture, so
                    // both must agree or parsing fails and the value is left unchanged.
                    var value = arg1?[0]?.ToString() + CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + arg1?[2]?.ToString();
                    // A PickerType not listed below writes nothing, but the picker is still closed
                    // after the switch.
                    switch (picker.PickerType)
                    {
                        case PickerType.HeatingOut:
                            // On a failed parse the view-model property keeps its old value and no
                            // error is shown.
                            if (decimal.TryParse(value, out var heatingOut))
                            {
                                this._vm.HeatAwayTemperature = heatingOut;
                            }

                            break;
                        case PickerType.CoolingOut:
                            if (decimal.TryParse(value, out var coolingOut))
                            {
                                this._vm.CoolAwayTemperature = coolingOut;
                            }

                            break;
                        case PickerType.HeatingIn:
                            if (decimal.TryParse(value, out var heatingIn))
                            {
                                this._vm.HeatHomeTemperature = heatingIn;
                            }

                            break;
                        case PickerType.CoolingIn:
                            if (decimal.TryParse(value, out var coolingIn))
                            {
                                this._vm.CoolHomeTemperature = coolingIn;
                            }

                            break;
                        case PickerType.HeatingNight:
                            if (decimal.TryParse(value, out var heatingNight))
                            {
                                this._vm.HeatNightTemperature = heatingNight;
                            }

                            break;
                        case PickerType.CoolingNight:
                            if (decimal.TryParse(value, out var coolingNight))
                            {
                                this._vm.CoolNightTemperature = coolingNight;
                            }

                            break;
                    }

                    // Closing happens after the write, whether or not the parse succeeded.
                    picker.IsOpen = false;
                }
                // Returning false makes this a one-shot timer.
                return false;
            });
        }

        /// <summary>
        /// Every picker shares this handler, so opening any of them disables switching on the
        /// heat/cool switch.
        /// </summary>
        private void OnPicker_Opened(object sender, EventArgs e)
        {
            // IsSwitchingEnabled is turned off for as long as a picker is open and restored only
            // by OnPicker_Closed.
            this._defaultSwitch.IsSwitchingEnabled = false;
        }

        private void OnPicker_Closed(object sender, EventArgs e)
        {
            // The re-enable waits 300 ms, which is longer than the 200 ms delay in the OK handler,
            // so the value write and close happen before the switch can be toggled again.
            Device.StartTimer(TimeSpan.FromMilliseconds(300), () =>
            {
                this._defaultSwitch.IsSwitchingEnabled = true;
                // Returning false runs the re-enable only once.
                return false;
            });
        }

        /// <summary>
        /// Event that closes the picker when the user clicks the CancelButton
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">Empty event args</param>
        private void OnPickerCancelButtonClicked(object sender, EventArgs e)
        {
            // Matches on the Syncfusion base type, so any SfPicker sender is closed; any other
            // sender is ignored.
            if (sender is Syncfusion.SfPicker.XForms.SfPicker picker)
            {
                picker.IsOpen = false;
            }
        }
    }
}
