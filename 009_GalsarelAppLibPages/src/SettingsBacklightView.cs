/*
 * Builds a settings page where the user toggles a touch-interface lock and picks a backlight mode
 * and level, all bound by property name to a SettingsBacklightViewModel from Bootstrapper. The
 * constructor builds the whole layout once. The backlight picker dialog is built in OnAppearing
 * and torn down in OnDisappearing, so it exists only while the page is showing. The level button
 * opens that picker, and the picker's OK handler writes the chosen mode back to the view model
 * after a short timer. A transparent button laid over the lock switch flips it, guarded by
 * IsOperationRunning.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Galsarel.App.Common;
using Galsarel.App.LibPages.Commons;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Controls.Entries;
using Galsarel.App.LibPages.Commons.Controls.Pickers;
using Galsarel.App.LibPages.Commons.Controls.Switches;
using Galsarel.App.LibPages.Commons.Converters;
using Galsarel.App.LibPages.Commons.Infrastructure;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.ViewModel;
using Syncfusion.SfPicker.XForms;
using Syncfusion.SfRangeSlider.XForms;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace Galsarel.App.LibPages
{
    /// <summary>
    /// Page built entirely in code; every control reads and writes the single view model set as
    /// BindingContext.
    /// </summary>
    public class SettingsBacklightView : ViewBase
    {
        #region Private Variables

        /// <summary>
        /// Resolved once in the constructor and also used as BindingContext, so the code-behind
        /// writes to the same instance the bindings read.
        /// </summary>
        private SettingsBacklightViewModel _vm;
        /// <summary>
        /// These strings are binding paths on the view model; renaming a view model property
        /// without changing them breaks the binding without any compile error.
        /// </summary>
        private const string ThermostatBacklightValue = "ThermostatBacklightValue";
        private const string LockTouchIsEnabled = "LockTouchIsEnabled";
        private const string SelectedBacklightMode = "SelectedBacklightMode";
        private const string BacklightModes = "BacklightModes";
        private const string ThermostatBacklightSliderVisible = "ThermostatBacklightSliderVisible";
        /// <summary>
        /// Null whenever the page is not showing; InitializeBacklightLevelPicker creates it and
        /// OnDisappearing disposes it and clears it.
        /// </summary>
        private SyncFPicker _backlightLevelPicker;
        private Grid _contentGrid;
        private readonly SyncFSwitch _switcherLockInterface;

        #endregion

        #region Constructors

        public SettingsBacklightView()
        {
            _vm = Bootstrapper.InstanceOf<SettingsBacklightViewModel>();
            BindingContext = _vm;
            Title = AppResources.SWIPEMENU_SETTINGS;

            #region Lock Interface Layout

            var lockInterfaceTitleLabel = new LabelLibPages
            {
                AutomationId = "lockInterfaceTitleId",
                Text = AppResources.ENABLE_TOUCH_INTERFACE,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand

            };

            _switcherLockInterface = new SyncFSwitch
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // The switch exposes an int SelectedIndex, so BoolToIntConverter maps it to and from
            // the bool LockTouchIsEnabled; TwoWay sends each flip back to the view model.
            _switcherLockInterface.SetBinding(SfSegmentedControl.SelectedIndexProperty, new Binding(LockTouchIsEnabled, BindingMode.TwoWay, new BoolToIntConverter()));

            // Sized from the switch's HeightRequest and WidthRequest as read at this moment, and
            // added to the same cell after the switch so it sits on top and takes the taps;
            // toggling then goes through OnSwitcherLockClicked instead of the switch itself.
            var switchInterfaceButton = new Button()
            {
                HeightRequest = _switcherLockInterface.HeightRequest,
                WidthRequest = _switcherLockInterface.WidthRequest,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            switchInterfaceButton.Clicked += OnSwitcherLockClicked;

            // Label in column 0; the switch and its overlay button share column 1 of row 0.
            var lockInterfaceGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    {lockInterfaceTitleLabel, 0, 0},
                    {_switcherLockInterface, 1, 0},
                    {switchInterfaceButton, 1, 0}
                },
            };

            #endregion

            #region Slider Layout

            var backlightLabel = new LabelLibPages
            {
                AutomationId = "houseNameId",
                Text = AppResources.BACKLIGHT_LEVEL,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
            };

            var btnBacklightLevel = new DefaultButton(ImageOrientation.TextOverImage)
            {
                HeightRequest = 60,
                WidthRequest = 280,
                BackgroundColor = BelsavoColor.Gray60,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.White,
                FontSize = 16
            };
            // The button shows the current mode name; this binding is read-only, and the mode
            // changes only through the picker's OK handler.
            btnBacklightLevel.SetBinding(DefaultButton.TextProperty, new Binding(SelectedBacklightMode));

            btnBacklightLevel.Clicked += (s, e) =>
                                         {
                                             // Taps before OnAppearing or after OnDisappearing
                                             // find no picker and do nothing.
                                             if (_backlightLevelPicker != null)
                                             {
                                                 // On Android the current mode is preselected by
                                                 // index, looking it up in ItemsSource as a
                                                 // Collection<string>; elsewhere the string is set as
                                                 // SelectedItem directly.
                                                 if (Device.RuntimePlatform == "Android")
                                                 {
                                                     _backlightLevelPicker.SelectedIndex = (_backlightLevelPicker.ItemsSource as Collection<string>)?.IndexOf(_vm.SelectedBacklightMode);
                                                 }
                                                 else {
                                                     _backlightLevelPicker.SelectedItem = _vm.SelectedBacklightMode;
                                                 }
                                                 // Opened only after the selection is set, so the
                                                 // dialog starts on the mode currently shown on the
                                                 // button.
                                                 _backlightLevelPicker.IsOpen = true;
                                             }
                                         };


            //Slider
            var sliderBacklight = new SfRangeSlider
            {
                Maximum = 10,
                Minimum = 1,
                Orientation = Syncfusion.SfRangeSlider.XForms.Orientation.Horizontal,
                TrackColor = Color.LightGray,
                TrackSelectionColor = Color.LightSeaGreen,
                ShowRange = false,
                ShowValueLabel = false,
                HeightRequest = 40,
                StepFrequency = 1,
                TickPlacement = TickPlacement.BottomRight
            };

            // Range 1 to 10 in steps of 1. The value is bound TwoWay to the same property as the
            // entry's text, so editing either one moves the other through the view model.
            sliderBacklight.SetBinding(SfRangeSlider.ValueProperty, new Binding(ThermostatBacklightValue, BindingMode.TwoWay));

            // Accepts at most two characters and a maximum of 10, matching the slider's Maximum.
            var sliderBackLightValueLabel = new NumericEntry
            {
                WidthRequest = 30,
                MaxValue = 10,
                MaxLength = 2,
            };
            // Bound to the same visibility property as its container grid below.
            sliderBackLightValueLabel.SetBinding(IsVisibleProperty, new Binding(ThermostatBacklightSliderVisible));
            sliderBackLightValueLabel.SetBinding(Entry.TextProperty, new Binding(ThermostatBacklightValue, BindingMode.TwoWay));
            sliderBackLightValueLabel.Margin = new Thickness(0, 0, 10, 0);

            // When the entry loses focus with empty text, it is refilled from the slider; for
            // example, clearing it while the slider is at 7 restores "7", and the TwoWay binding
            // writes that back. A slider value that reads 0 is reset to 1, the slider's Minimum.
            sliderBackLightValueLabel.Unfocused += (object obj, FocusEventArgs focusedEventArgs) =>
                                                   {
                                                       if (string.IsNullOrEmpty(sliderBackLightValueLabel.Text))
                                                       {
                                                           sliderBackLightValueLabel.Text = sliderBacklight.Value.ToString();
                                                       }
                                                       if (sliderBacklight.Value == 0)
                                                       {
                                                           sliderBacklight.Value = 1;
                                                       }
                                                   };

            // A fixed 50-unit column holds the numeric entry and a star column gives the slider
            // the remaining width.
            var grdSliderContainer = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                                    {
                                        new ColumnDefinition { Width = 50 },
                                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                                    }
            };

            grdSliderContainer.SetBinding(IsVisibleProperty, new Binding(ThermostatBacklightSliderVisible));
            grdSliderContainer.Children.Add(sliderBackLightValueLabel, 0, 0);
            grdSliderContainer.Children.Add(sliderBacklight, 1, 0);
            #endregion

            // Two-unit divider, placed in row 1 between the lock row and the backlight label.
            var hrBoxView = new BoxView
            {
                HeightRequest = 2,
                BackgroundColor = BelsavoColor.White80
            };

            var okButton = new DefaultButton(ImageOrientation.TextOverImage)
            {
                AutomationId = "cmdNext",
                FullSize = true,
                Source = "img_04.png",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End
            };
            // Bound to OkCommand by a literal path, unlike the other bindings, which use the
            // constants above.
            okButton.SetBinding(DefaultButton.ClickCommandProperty, new Binding("OkCommand"));

            var backgroundImage = new Image
            {
                Source = ImageSource.FromFile("background.png"),
                Aspect = Aspect.Fill
            };

            // Rows: 0 lock row, 1 divider, 2 label, 3 level button, 4 a 5-unit row that hosts the
            // picker, 5 slider, 6 a star spacer that pushes row 7, the OK button, to the bottom.
            _contentGrid = new Grid
            {
                Margin = new Thickness(15, 15, 15, 35),
                RowDefinitions = new RowDefinitionCollection
                                 {
                                     new RowDefinition { Height = GridLength.Auto },
                                     new RowDefinition { Height = GridLength.Auto },
                                     new RowDefinition { Height = GridLength.Auto },
                                     new RowDefinition { Height = GridLength.Auto },
                                     new RowDefinition { Height = 5 },
                                     new RowDefinition { Height = GridLength.Auto },
                                     new RowDefinition { Height = GridLength.Star },
                                     new RowDefinition { Height = GridLength.Auto },
                                 }
            };

            _contentGrid.Children.Add(lockInterfaceGrid, 0, 0);
            _contentGrid.Children.Add(backlightLabel, 0, 2);
            _contentGrid.Children.Add(btnBacklightLevel, 0, 3);
            _contentGrid.Children.Add(grdSliderContainer, 0, 5);
            _contentGrid.Children.Add(hrBoxView, 0, 1);
            _contentGrid.Children.Add(okButton, 0, 7);

            // Both children share one cell; the image is added first so the content grid draws
            // over it.
            Content = new Grid
            {
                Children =
                {
                    backgroundImage,
                    _contentGrid
                }
            };
        }

        #endregion

        #region Overrides

     protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance because OnDisappearing destroys the picker.
            InitializeBacklightLevelPicker();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Closes the dialog, detaches both handlers, removes the picker from row 4, disposes
            // it and nulls the field, so the next OnAppearing builds a fresh one.
            if (_backlightLevelPicker != null)
            {
                _backlightLevelPicker.IsOpen = false;
                _backlightLevelPicker.CustomOkButtonClicked -= OnBacklightLevelPickerOkButtonClicked;
                _backlightLevelPicker.CustomCancelButtonClicked -= OnBacklightLevelPickerCancelButtonClicked;
                _contentGrid.Children.Remove(_backlightLevelPicker);
                _backlightLevelPicker.Dispose();
                _backlightLevelPicker = null;
            }
        }

        private void InitializeBacklightLevelPicker()
        {
            // Guards against adding a second picker if OnAppearing runs again before
            // OnDisappearing.
            if (_backlightLevelPicker == null)
            {
                _backlightLevelPicker = new SyncFPicker(PickerMode.Dialog, PickerType.Undefined)
                                        {
                                            HeaderText = AppResources.BACKLIGHT_LEVEL,
                                            SelectedItemFontSize = 20,
                                            UnSelectedItemFontSize = 20
                                        };
                // The Android branch of the level button expects this source to be a
                // Collection<string> when it looks up the index.
                _backlightLevelPicker.SetBinding(SfPicker.ItemsSourceProperty, new Binding(BacklightModes));
                _backlightLevelPicker.CustomOkButtonClicked += OnBacklightLevelPickerOkButtonClicked;
                _backlightLevelPicker.CustomCancelButtonClicked += OnBacklightLevelPickerCancelButtonClicked;
                // Hosted in the 5-unit row 4; it is shown in dialog mode, so the row only anchors
                // it in the layout.
                _contentGrid.Children.Add(_backlightLevelPicker, 0, 4);
            }
        }

        private void OnBacklightLevelPickerCancelButtonClicked(object sender, EventArgs e)
        {
            _backlightLevelPicker.IsOpen = false;
        }

        private void OnBacklightLevelPickerOkButtonClicked(object sender, ButtonSelectionChangedEventArgs e)
        {
            // The update is deferred by 200 ms through Device.StartTimer rather than applied
            // inside the click event.
            Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
                                                              {
                                                                  if (Device.RuntimePlatform == "Android")
                                                                  {
                                                                      // On Android the mode is read from the sending
                                                                      // picker's SelectedItem.
                                                                      var syncPicker = sender as SyncFPicker;
                                                                      _vm.SelectedBacklightMode = syncPicker?.SelectedItem as string;
                                                                      syncPicker.IsOpen = false;
                                                                  }
                                                                  else
                                                                  {
                                                                      // On other platforms the mode is the first entry of
                                                                      // the event's NewValue, taken as a string.
                                                                      _vm.SelectedBacklightMode = (e.NewValue?[0] as string) ?? e.NewValue[0] as string;
                                                                      _backlightLevelPicker.IsOpen = false;
                                                                  }

                                                                  // Returning false stops the timer, so the callback
                                                                  // runs once per OK click.
                                                                  return false;
                                                              });
        }

        #endregion

        #region EventHandlers

        private void OnSwitcherLockClicked(object sender, EventArgs e)
        {
            // Taps arriving while the flag is set are dropped.
            if (!IsOperationRunning)
            {
                IsOperationRunning = true;
                // Flips the index: 0 becomes 1 and any other value becomes 0; the TwoWay binding
                // then passes the new index through the converter to LockTouchIsEnabled.
                _switcherLockInterface.SelectedIndex = _switcherLockInterface.SelectedIndex.Equals(0) ? 1 : 0;
                // The flag was set just above; the call passes 1000 so the handler can later
                // accept taps again.
                SetToFalseIsOperationRunning(1000);
            }
        } 
        #endregion
    }
}
