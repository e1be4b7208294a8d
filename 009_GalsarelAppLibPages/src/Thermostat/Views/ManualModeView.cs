/*
 * Shows the manual-mode thermostat page, where the user picks a temperature, a day and a time and
 * confirms with an OK button. The page resolves ManualModeViewModel from the Autofac container and
 * makes it the binding context. Buttons then show its values, and most of them are disabled while
 * its AreConnectionProblems flag is true. Three Syncfusion dialog pickers exist only between
 * OnAppearing and OnDisappearing, so every button handler checks them for null first. Picker OK
 * handlers write the chosen values back to the view model. A bindable property follows the
 * connection flag, swaps the toolbar items and removes the disconnected overlay.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using Autofac;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.Commons;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Controls.Buttons;
using Galsarel.App.LibPages.Commons.Controls.Pickers;
using Galsarel.App.LibPages.Commons.Controls.Views;
using Galsarel.App.LibPages.Commons.Converters;
using Galsarel.App.LibPages.Commons.Infrastructure;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Thermostat.ViewModels;
using Galsarel.App.LibPages.ViewModel;
using Syncfusion.SfPicker.XForms;
using Xamarin.Forms;
using Grid = Xamarin.Forms.Grid;
using Image = Xamarin.Forms.Image;

namespace Galsarel.App.LibPages.Thermostat.Views
{
    public class ManualModeView : ViewBase
    {
        private readonly ManualModeViewModel _vm;
        /// <summary>
        /// The property is registered under the name "AreConnectionProblems", while its wrapper is
        /// IsDisconnectedVisible. It defaults to false, binds two-way, and routes every change to
        /// OnIsDisconnectedVisible.
        /// </summary>
        public static readonly BindableProperty IsDisconnectedVisibleProperty = BindableProperty.Create("AreConnectionProblems", typeof(Boolean), typeof(ManualModeView), false, BindingMode.TwoWay, null, OnIsDisconnectedVisible);

        /// <summary>
        /// These are binding paths on ManualModeViewModel; the third names the connection flag that
        /// disables inputs and drives the toolbar.
        /// </summary>
        private const string TemperatureItems = "TemperatureItems";
        private const string DayItems = "DayItems";
        private const string AreConnectionProbems = "AreConnectionProblems";

        /// <summary>
        /// The pickers are null until OnAppearing creates them, and are set back to null when
        /// OnDisappearing disposes them.
        /// </summary>
        private SyncFTemperaturePicker _temperaturePicker;
        private SyncFPicker _dayPicker;
        private SyncFTimePicker _timePicker;

        private DefaultButton _btnTemperature;
        private DefaultButton _btnDate;
        private TimeButton _btnTime;
        private readonly Grid _contentGrid;
        private DefaultButton _btnOk;

        /// <summary>
        /// The overlay is created once and then added to or removed from _layoutGrid, never
        /// rebuilt.
        /// </summary>
        private readonly DisconnectedView _disconnectedView;
        private readonly ToolbarItem _disconnectToolBarItem;
        private readonly Grid _layoutGrid;

        public ManualModeView()
        {
            // The view model comes from the global container. Setting it as BindingContext makes
            // every string binding path below resolve against it.
            _vm = Bootstrapper.Instance.Container.Resolve<ManualModeViewModel>();

            BindingContext = _vm;

            _layoutGrid = new Grid();

            Title = AppResources.SWIPEMENU_HOME;

            _disconnectedView = new DisconnectedView();

            // Tapping the spinner icon lays the DisconnectedView over the page as an extra child
            // of _layoutGrid. It is removed by OnCloseClicked or when the connection flag turns
            // false.
            _disconnectToolBarItem = new ToolbarItem(string.Empty, Constants.SmallDisconnectedSpinnerImage, () =>
            {
                _layoutGrid.Children.Add(_disconnectedView);
            });

            var lblTitle = new LabelLibPages
            {
                Text = AppResources.TITLE_THERMOSTAT_MANUAL,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
            };

            var lblTemperature = new LabelLibPages
            {
                Text = AppResources.RESET_TEMPERATURE,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Margin = new Thickness(0, 7, 0, 0),
            };

            var lblDate = new LabelLibPages
            {
                Text = AppResources.RESET_TEMPERATURE_UNTIL,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            };

            _btnTemperature = new DefaultButton(Common.ImageOrientation.Left)
            {
                HeightRequest = 60,
                WidthRequest = 200,
                BackgroundColor = BelsavoColor.Gray60,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 30,
                TextColor = Color.White
            };

            // SyncFusionDecimalToString turns the decimal SelectedTemperature into the button
            // text.
            _btnTemperature.SetBinding(DefaultButton.TextProperty, new Binding("SelectedTemperature", BindingMode.Default, new SyncFusionDecimalToString()));
            // NegationConverter inverts the flag, so the button is enabled only while
            // AreConnectionProblems is false.
            _btnTemperature.SetBinding(DefaultButton.IsEnabledProperty, new Binding(AreConnectionProbems, converter: new NegationConverter()));

            _btnTemperature.Clicked += (s, e) =>
            {
                if (_temperaturePicker != null)
                {
                    // The preselection mirrors the picker's three columns: integer part, the
                    // current culture's decimal separator, and decimal part.
                    // OnTemperaturePickerOkButtonClicked reads back the same columns, 0 and 2.
                    var integer = Math.Floor(_vm.SelectedTemperature);
                    var decimals = _vm.SelectedTemperature.GetDecimalPart();

                    _temperaturePicker.SelectedItem = new ObservableCollection<object>
                    {
                        integer.ToString(CultureInfo.InvariantCulture),
                        CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator,
                        decimals.ToString()
                    };

                    _temperaturePicker.IsOpen = true;
                }
            };

            _btnDate = new DefaultButton(Common.ImageOrientation.Left)
            {
                HeightRequest = 60,
                WidthRequest = 200,
                BackgroundColor = BelsavoColor.Gray60,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 30,
                TextColor = Color.White
            };

            _btnDate.SetBinding(DefaultButton.TextProperty, new Binding("SelectedDay"));
            _btnDate.SetBinding(DefaultButton.IsEnabledProperty, new Binding(AreConnectionProbems, converter: new NegationConverter()));

            _btnDate.Clicked += (s, e) =>
            {
                if (_dayPicker != null)
                {
                    // This preselects the view model's current day so the dialog opens on it.
                    _dayPicker.SelectedItem = _vm.SelectedDay;
                    _dayPicker.IsOpen = true;
                }
            };

            _btnTime = new TimeButton
            {
                HeightRequest = 60,
                WidthRequest = 200
            };

            _btnTime.SetBinding(TimeButton.HourProperty, new Binding("SelectedHour"));
            _btnTime.SetBinding(TimeButton.MinuteProperty, new Binding("SelectedMinute"));
            // Unlike the other buttons, the time button is enabled by the view model's own
            // IsTimeEnabledAndConnected rather than by the negated connection flag.
            _btnTime.SetBinding(TimeButton.ButtonEnabledProperty, new Binding("IsTimeEnabledAndConnected"));

            _btnTime.Clicked += (s, e) =>
            {
                if (_timePicker != null)
                {
                    // The columns are hour, a ":" separator and minute. The OK handler parses
                    // index 0 as the hour and index 2 as the minute.
                    _timePicker.SelectedItem = new ObservableCollection<object>() { _vm.SelectedHour, ":", _vm.SelectedMinute };
                    _timePicker.IsOpen = true;
                }
            };

            var lblErrorResult = new LabelActionResultLibPages
            {
                VerticalOptions = LayoutOptions.Center,
            };

            lblErrorResult.SetBinding(Label.TextProperty, new Binding("PageErrorText"));

            _btnOk = new DefaultButton(Common.ImageOrientation.Left)
            {
                FullSize = true,
                AutomationId = "cmdGotIt",
                Source = "img_04.png",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 0, 35)
            };

            // The string overload binds ClickCommandProperty to the "OkClick" path on the view
            // model.
            _btnOk.SetBinding(DefaultButton.ClickCommandProperty, "OkClick");
            _btnOk.SetBinding(DefaultButton.IsEnabledProperty, new Binding(AreConnectionProbems, converter: new NegationConverter()));

            var background = new Image { Source = ImageSource.FromFile("background.png"), Aspect = Aspect.AspectFill };

            // In this row plan, pickers are later inserted into rows 4, 8 and 11, each just below
            // its button. The star row 12 holds the error label and takes the leftover height, and
            // fixed row 13 holds the OK button.
            _contentGrid = new Grid
            {
                Margin = new Thickness(15, 15, 15, 0),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = 40.0 },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = 10.0 },
                    new RowDefinition { Height = 10.0 },
                    new RowDefinition { Height = 40.0 },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = 10.0 },
                    new RowDefinition { Height = 8.0 },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = 10.0 },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = 92.0 },
                }
            };

            _contentGrid.Children.Add(lblTitle, 0, 0);
            _contentGrid.Children.Add(lblTemperature, 0, 2);
            _contentGrid.Children.Add(_btnTemperature, 0, 3);
            _contentGrid.Children.Add(lblDate, 0, 6);
            _contentGrid.Children.Add(_btnDate, 0, 7);
            _contentGrid.Children.Add(_btnTime, 0, 10);
            _contentGrid.Children.Add(lblErrorResult, 0, 12);
            _contentGrid.Children.Add(_btnOk, 0, 13);

            var scrollView = new ScrollView
            {
                Content = _contentGrid
            };

            // Both children share the single cell of _layoutGrid. Order sets drawing order, so the
            // background sits below the scroll view and a later-added overlay sits above both.
            _layoutGrid.Children.Add(background);
            _layoutGrid.Children.Add(scrollView);

            Content = _layoutGrid;

            // This binding makes IsDisconnectedVisible track the view-model flag, so toolbar
            // changes happen without any explicit call.
            SetBinding(IsDisconnectedVisibleProperty, new Binding(AreConnectionProbems));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Each Initialize method creates its picker only when the field is null, so a repeated
            // appearance does not add duplicates.
            InitializeTimePicker();
            InitializeDayPicker();
            InitializeTemperaturePicker();

            // The subscription is paired with the unsubscribe in OnDisappearing, so each
            // appearance adds exactly one handler.
            _disconnectedView.CloseClicked += OnCloseClicked;
        }

        /// <summary>
        /// For each picker, this unhooks its handlers, closes it, removes it from the grid,
        /// disposes it and nulls the field. The next OnAppearing then builds fresh pickers, and
        /// button handlers in between see null and do nothing.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (_timePicker != null)
            {
                _timePicker.CustomOkButtonClicked -= OnTimePickerOkButtonClicked;
                _timePicker.CustomCancelButtonClicked -= OnPickerCancelButtonClicked;

                _timePicker.IsOpen = false;
                _contentGrid.Children.Remove(_timePicker);
                _timePicker.Dispose();
                _timePicker = null;
            }

            if (_dayPicker != null)
            {
                _dayPicker.CustomOkButtonClicked -= OnDayPickerOkButtonClicked;
                _dayPicker.CustomCancelButtonClicked -= OnPickerCancelButtonClicked;

                _dayPicker.IsOpen = false;
                _contentGrid.Children.Remove(_dayPicker);
                _dayPicker.Dispose();
                _dayPicker = null;
            }

            if (_temperaturePicker != null)
            {
                _temperaturePicker.CustomOkButtonClicked -= OnTemperaturePickerOkButtonClicked;
                _temperaturePicker.CustomCancelButtonClicked -= OnPickerCancelButtonClicked;

                _contentGrid.Children.Remove(_temperaturePicker);
                _temperaturePicker.IsOpen = false;
                _temperaturePicker.Dispose();
                _temperaturePicker = null;
            }

            // Clearing Midnight means a 24:00 choice made in the time picker does not carry over
            // to the next visit.
            _vm.Midnight = false;

            _disconnectedView.CloseClicked -= OnCloseClicked;
        }

        private void InitializeTimePicker()
        {
            if (_timePicker == null)
            {
                // The time picker is added to row 11, directly under the time button in row 10.
                _timePicker = new SyncFTimePicker(PickerMode.Dialog, PickerType.Undefined);
                _timePicker.CustomOkButtonClicked += OnTimePickerOkButtonClicked;
                _timePicker.CustomCancelButtonClicked += OnPickerCancelButtonClicked;

                _contentGrid.Children.Add(_timePicker, 0, 11);
            }
        }

        private void InitializeTemperaturePicker()
        {
            if (_temperaturePicker == null)
            {
                _temperaturePicker = new SyncFTemperaturePicker(PickerMode.Dialog, PickerType.Temperature)
                {
                    HeaderText = AppResources.RESET_TEMPERATURE
                };

                _temperaturePicker.SetBinding(SfPicker.ItemsSourceProperty, new Binding(TemperatureItems));

                // When the view model offers exactly one temperature item, looping is turned off.
                if (_vm.TemperatureItems.Count == 1)
                {
                    _temperaturePicker.EnableLooping = false;
                }

                _temperaturePicker.CustomOkButtonClicked += OnTemperaturePickerOkButtonClicked;
                _temperaturePicker.CustomCancelButtonClicked += OnPickerCancelButtonClicked;

                _contentGrid.Children.Add(_temperaturePicker, 0, 4);
            }
        }

        private void InitializeDayPicker()
        {
            if (_dayPicker == null)
            {
                _dayPicker = new SyncFPicker(PickerMode.Dialog, PickerType.Day)
                {
                    HeaderText = AppResources.DAY_PICKER_TITLE,
                };

                _dayPicker.SetBinding(SfPicker.ItemsSourceProperty, new Binding(DayItems));
                _dayPicker.CustomOkButtonClicked += OnDayPickerOkButtonClicked;
                _dayPicker.CustomCancelButtonClicked += OnPickerCancelButtonClicked;

                _contentGrid.Children.Add(_dayPicker, 0, 8);
            }
        }

        private void OnTemperaturePickerOkButtonClicked(object sender, ButtonSelectionChangedEventArgs e)
        {
            // The selection is handled once, 200 ms later, on the device timer; returning false
            // stops the timer from repeating. The event args are captured, so the values read are
            // those of this click.
            Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
            {
                var collection = e.NewValue;
                if (collection != null)
                {
                    decimal selectedTemperature;

                    // Columns 0 and 2 are joined with the current UI culture's separator and
                    // parsed in that culture. For example, "21", a separator and "5" become the
                    // string "21.5", which parses to 21.5 in a culture whose separator is a dot.
                    // If parsing fails, SelectedTemperature stays unchanged, but the picker still
                    // closes.
                    if (decimal.TryParse(collection[0]?.ToString() + CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator + collection[2]?.ToString(), NumberStyles.Number, CultureInfo.CurrentUICulture, out selectedTemperature))
                    {
                        _vm.SelectedTemperature = selectedTemperature;
                    }

                    if (_temperaturePicker != null)
                    {
                        _temperaturePicker.IsOpen = false;
                    }
                }

                return false;
            });
        }

        private void OnTimePickerOkButtonClicked(object sender, ButtonSelectionChangedEventArgs e)
        {
            Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
            {
                var collection = e.NewValue;

                // The selection is accepted only with at least three items whose hour and minute
                // are strings that parse as integers. Otherwise nothing is written and the picker
                // stays open.
                if (collection != null && (collection.Count > 2 && int.TryParse(collection[0] as string, out var selectedHour) && int.TryParse(collection[2] as string, out var selectedMinute)))
                {
                    // Hour 24 marks midnight and forces the minutes to 0. For example, "24", ":",
                    // "30" sets Midnight to true and SelectedTime to TimeSpan(24,0,0), which
                    // equals one day. "08", ":", "15" gives 08:15:00 with Midnight false.
                    _vm.Midnight = selectedHour == 24;
                    _vm.SelectedTime = new TimeSpan(selectedHour, _vm.Midnight ? 0 : selectedMinute, 0);

                    if (_timePicker != null)
                    {
                        _timePicker.IsOpen = false;
                    }
                }

                return false;
            });
        }

        private void OnDayPickerOkButtonClicked(object sender, ButtonSelectionChangedEventArgs e)
        {
            // Unlike the other OK handlers, this one runs immediately with no timer. It acts only
            // when the sender is a SyncFPicker.
            if (sender is SyncFPicker picker)
            {
                // SelectedDay becomes the first column's string, or null if NewValue is null or
                // that item is not a string.
                _vm.SelectedDay = e.NewValue?[0] as string;

                picker.IsOpen = false;
            }
        }

        public bool IsDisconnectedVisible
        {
            get => (bool)GetValue(IsDisconnectedVisibleProperty);
            set => SetValue(IsDisconnectedVisibleProperty, value);
        }

        private static void OnIsDisconnectedVisible(BindableObject bindable, object oldValue, object newValue)
        {
            // The call is ignored unless the object is a ManualModeView and the new value is a
            // bool.
            if (!(bindable is ManualModeView view) || !(newValue is bool)) 
                return;

            var isVisible = (bool)newValue;

            if (isVisible)
            {
                // Removing both items before adding one keeps exactly one disconnect item in the
                // toolbar, even if the flag is set to true twice.
                view.ToolbarItems.Remove(view._disconnectToolBarItem);
                view.ToolbarItems.Remove(view.EmptyToolbarItem);

                view.ToolbarItems.Add(view._disconnectToolBarItem);
            }
            else
            {
                // When the connection returns, the disconnect item is swapped back for
                // EmptyToolbarItem and any open overlay is taken down.
                view.ToolbarItems.Remove(view.EmptyToolbarItem);
                view.ToolbarItems.Remove(view._disconnectToolBarItem);

                view.ToolbarItems.Add(view.EmptyToolbarItem);

                view._layoutGrid.Children.Remove(view._disconnectedView);
            }
        }

        /// <summary>
        /// Closing removes only the overlay. The connection flag is unchanged, so the toolbar
        /// spinner stays and can reopen the overlay.
        /// </summary>
        private void OnCloseClicked(object sender, EventArgs arg)
        {
            _layoutGrid.Children.Remove(_disconnectedView);
        }

        /// <summary>
        /// All three pickers share this cancel handler. It only closes the dialog and leaves the
        /// view model unchanged.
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
