/*
 * Shows a page for choosing a day and a time, both held in an OffModeViewModel resolved from the
 * Autofac container and used as the page's BindingContext. The constructor builds the fixed layout
 * and binds the buttons to the view model. The day and time pickers exist only while the page is
 * visible: OnAppearing creates them and OnDisappearing closes, unhooks and disposes them. When the
 * user presses OK in a picker, its handler writes the choice back to the view model. The
 * IsDisconnectedVisible bindable property follows AreConnectionProblems and, when it changes,
 * swaps the toolbar item and takes down the disconnected overlay.
 */
using Autofac;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.Commons;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Controls.Buttons;
using Galsarel.App.LibPages.Commons.Controls.Pickers;
using Galsarel.App.LibPages.Commons.Controls.Views;
using Galsarel.App.LibPages.Commons.Infrastructure;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Thermostat.ViewModels;
using Syncfusion.SfPicker.XForms;
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Galsarel.App.LibPages.ViewModel;

namespace Galsarel.App.LibPages.Thermostat.Views
{
    public class OffModeView : ViewBase
    {
        #region Contants

        /// <summary>
        /// nameof keeps these binding paths in step with the view model's property names, so
        /// renaming a property there fails at compile time instead of silently breaking a binding.
        /// </summary>
        private const string SelectedDay = nameof(OffModeViewModel.SelectedDay);
        private const string DayItems = nameof(OffModeViewModel.DayItems);
        private const string AreConnectionProblems = nameof(OffModeViewModel.AreConnectionProblems);

        #endregion

        /// <summary>
        /// Backing store for the <see cref="IsDisconnectedVisible"/> property.
        /// </summary>
        public static readonly BindableProperty IsDisconnectedVisibleProperty = BindableProperty.Create(nameof(AreConnectionProblems), typeof(bool), typeof(OffModeView), false, BindingMode.OneWay, propertyChanged: OnIsDisconnectedVisible);

        #region Attributes

        /// <summary>
        /// Resolved once in the constructor. The same instance serves the bindings and is written
        /// to directly by the picker OK handlers.
        /// </summary>
        private readonly OffModeViewModel _vm;
        /// <summary>
        /// These two pickers are null except between OnAppearing and OnDisappearing, which is why
        /// every handler that uses them checks for null first.
        /// </summary>
        private SyncFPicker _dayPicker;
        private SyncFTimePicker _timePicker;
        private DefaultButton _btnDate;
        private TimeButton _btnTime;
        private DefaultButton _btnOk;
        private readonly ToolbarItem _disconnectToolBarItem;
        /// <summary>
        /// _layoutGrid stacks the background, the scrolling content and, on demand, the
        /// disconnected overlay in one cell. _contentGrid holds the visible controls and both
        /// pickers.
        /// </summary>
        private readonly Grid _contentGrid, _layoutGrid;
        private readonly DisconnectedView _disconnectedView;
        #endregion


        public OffModeView()
        {
            // Every binding below that has no explicit source resolves against this view model.
            _vm = Bootstrapper.Instance.Container.Resolve<OffModeViewModel>();
            BindingContext = _vm;

            _layoutGrid = new Grid();

            Title = AppResources.SWIPEMENU_HOME;
            _disconnectedView = new DisconnectedView();

            // This item is shown only while IsDisconnectedVisible is true. Its command lays the
            // disconnected overlay over the whole page by adding it last to _layoutGrid.
            _disconnectToolBarItem = new ToolbarItem
            {
                Text = string.Empty,
                Icon =  Constants.SmallDisconnectedSpinnerImage,
                Command = new Command(() =>
                {
                    _layoutGrid.Children.Add(_disconnectedView);
                })
            };
            #region Day part

            _btnDate = new DefaultButton
            {
                HeightRequest = 60,
                WidthRequest = 200,
                BackgroundColor = BelsavoColor.Gray60,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 30,
                TextColor = Color.White,
            };

            _btnDate.SetBinding(DefaultButton.TextProperty, new Binding(SelectedDay));

            // Bound to AreConnectionProblems through NegationConverter, the same way as _btnOk
            // below.
            _btnDate.SetBinding(DefaultButton.IsEnabledProperty, new Binding(AreConnectionProblems, converter: new NegationConverter()));


            _btnDate.Clicked += (s, e) =>
            {
                // Before OnAppearing or after OnDisappearing there is no picker, so a click does
                // nothing.
                if (_dayPicker == null)
                {
                    return;
                }

                // Preselects the view model's current day so the dialog opens on it and not on a
                // stale selection.
                _dayPicker.SelectedItem = _vm.SelectedDay;

                _dayPicker.IsOpen = true;
            };

            #endregion

            #region Hour part
            _btnTime = new TimeButton
            {
                HeightRequest = 60,
                WidthRequest = 200
            };

            _btnTime.SetBinding(TimeButton.HourProperty, new Binding(nameof(OffModeViewModel.SelectedHour)));
            _btnTime.SetBinding(TimeButton.MinuteProperty, new Binding(nameof(OffModeViewModel.SelectedMinute)));
            // The time button's enabled state comes from its own view model property, not from the
            // converted AreConnectionProblems used by the date and OK buttons.
            _btnTime.SetBinding(TimeButton.ButtonEnabledProperty, new Binding(nameof(OffModeViewModel.IsTimeEnabledAndConnected)));

            _btnTime.Clicked += (s, e) =>
            {
                if (_timePicker == null)
                {
                    return;
                }

                // The selection has three columns: hour, the ":" separator and minute.
                // OnTimePickerOkButtonClicked reads indexes 0 and 2 of this same shape.
                _timePicker.SelectedItem = new ObservableCollection<object> { _vm.SelectedHour, ":", _vm.SelectedMinute };

                _timePicker.IsOpen = true;
            };
            #endregion

            #region Page Errors
            LabelActionResultLibPages lblErrors = new LabelActionResultLibPages()
            {
                VerticalOptions = LayoutOptions.Center
            };
            lblErrors.SetBinding(Label.TextProperty, new Binding(nameof(OffModeViewModel.PageErrorText)));
            #endregion

            #region Footer

            LabelLibPages lblOffUntilTitle = new LabelLibPages
            {
                Text = AppResources.TITLE_THERMOSTAT_TURN_OFF,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };

            LabelLibPages lblOffUntil = new LabelLibPages
            {
                Text = AppResources.OFF_UNTIL,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };

            _btnOk = new DefaultButton
            {
                AutomationId = "cmdGotIt",
                Source = "img_04.png",
                FullSize = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End
            };

            _btnOk.SetBinding(DefaultButton.ClickCommandProperty, new Binding(nameof(OffModeViewModel.OkClick)));
            _btnOk.SetBinding(DefaultButton.IsEnabledProperty, new Binding(AreConnectionProblems, converter: new NegationConverter()));

            var imgBackground = new Image { Source = ImageSource.FromFile("background.png"), Aspect = Aspect.Fill };
            // Of the 15 rows, the labelled controls use 0, 5, 6, 10, 13 and 14. The pickers go
            // into the 10-high rows 8 and 12, beside the date and time buttons. The star row 13
            // takes the remaining height for errors, and the fixed 92 row holds the OK button.
            _contentGrid = new Grid
            {
                Margin = new Thickness(15, 15, 15, 35),
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition{ Height = GridLength.Auto },
                    new RowDefinition{ Height= 7 },
                    new RowDefinition{ Height= 40 },
                    new RowDefinition{ Height= GridLength.Auto },
                    new RowDefinition{ Height= 10 },
                    new RowDefinition{ Height= 40 },
                    new RowDefinition{ Height= GridLength.Auto },
                    new RowDefinition{ Height= 8 },
                    new RowDefinition{ Height= 10 },
                    new RowDefinition{ Height= 8 },
                    new RowDefinition{ Height= GridLength.Auto },
                    new RowDefinition{ Height= 8 },
                    new RowDefinition{ Height= 10 },
                    new RowDefinition{ Height= GridLength.Star },
                    new RowDefinition{ Height= 92 }
                }
            };

            _contentGrid.Children.Add(lblOffUntilTitle, 0, 0);
            _contentGrid.Children.Add(lblOffUntil, 0, 5);
            _contentGrid.Children.Add(_btnDate, 0, 6);
            _contentGrid.Children.Add(_btnTime, 0, 10);
            _contentGrid.Children.Add(lblErrors, 0, 13);
            _contentGrid.Children.Add(_btnOk, 0, 14);

            #endregion

            // In a Grid cell, later children draw above earlier ones, so the background goes first
            // and the overlay, when added, covers both.
            var scrollView = new ScrollView { Content = _contentGrid };
          
            _layoutGrid.Children.Add(imgBackground);
            _layoutGrid.Children.Add(scrollView);

            Content = _layoutGrid;

            // The change callback OnIsDisconnectedVisible does the toolbar and overlay work, so
            // this binding is what ties it to the view model's connection state.
            SetBinding(IsDisconnectedVisibleProperty, new Binding(AreConnectionProblems));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance. The null guards inside make these calls do nothing when a
            // picker already exists.
            InitializeDayPicker();
            InitializeTimePicker();

            // Paired with the unsubscribe in OnDisappearing, so the handler stays attached only
            // once for each visible period.
            _disconnectedView.CloseClicked += OnCloseClicked;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Removes the overlay so it is not still showing when the page comes back.
            _layoutGrid.Children.Remove(_disconnectedView);

            // Close, unhook, remove from the grid, dispose, then set to null, so that
            // InitializeDayPicker builds a new picker the next time the page appears.
            if (_dayPicker != null)
            {
                _dayPicker.IsOpen = false;
                _dayPicker.CustomOkButtonClicked -= OnDayPickerOkButtonClicked;
                _dayPicker.CustomCancelButtonClicked -= OnDayPickerCancelButtonClicked;
                _contentGrid.Children.Remove(_dayPicker);
                _dayPicker.Dispose();
                _dayPicker = null;
            }

            if (_timePicker != null)
            {
                _timePicker.IsOpen = false;
                _timePicker.CustomOkButtonClicked -= OnTimePickerOkButtonClicked;
                _timePicker.CustomCancelButtonClicked -= OnTimePickerCancelButtonClicked;
                _contentGrid.Children.Remove(_timePicker);
                _timePicker.Dispose();
                _timePicker = null;
            }

            // Clears the midnight flag set by the time picker, so it does not carry over to the
            // next visit.
            _vm.Midnight = false;

            _disconnectedView.CloseClicked -= OnCloseClicked;
        }

        private void InitializeDayPicker()
        {
            if (_dayPicker != null)
                return;

            _dayPicker = new SyncFPicker(PickerMode.Dialog, PickerType.Undefined)
            {
                HeaderText = AppResources.DAY_PICKER_TITLE
            };

            // The binding resolves once the picker is added to _contentGrid below and inherits the
            // page's BindingContext.
            _dayPicker.SetBinding(SyncFPicker.ItemsSourceProperty, new Binding(DayItems));

            _dayPicker.CustomOkButtonClicked += OnDayPickerOkButtonClicked;
            _dayPicker.CustomCancelButtonClicked += OnDayPickerCancelButtonClicked;

            _contentGrid.Children.Add(_dayPicker, 0, 8);
        }

        private void InitializeTimePicker()
        {
            if (_timePicker != null)
                return;

            _timePicker = new SyncFTimePicker(PickerMode.Dialog, PickerType.Undefined);

            _timePicker.CustomOkButtonClicked += OnTimePickerOkButtonClicked;
            _timePicker.CustomCancelButtonClicked += OnTimePickerCancelButtonClicked;

            _contentGrid.Children.Add(_timePicker, 0, 12);
        }

        #region Events

        private void OnDayPickerCancelButtonClicked(object sender, EventArgs e)
        {
            _dayPicker.IsOpen = false;
        }

        private void OnDayPickerOkButtonClicked(object sender, ButtonSelectionChangedEventArgs e)
        {
            // Takes the first column of the new selection. The result is null if NewValue is null
            // or its first entry is not a string.
            _vm.SelectedDay = e.NewValue?[0] as string;

            _dayPicker.IsOpen = false;
        }
        private void OnTimePickerCancelButtonClicked(object sender, EventArgs e)
        {
            _timePicker.IsOpen = false;
        }

        private void OnTimePickerOkButtonClicked(object sender, ButtonSelectionChangedEventArgs e)
        {
            // The work runs on a one-shot timer 200 ms later; returning false stops it after one
            // run. By then the page may have disappeared and _timePicker may be null, hence the
            // check before closing it.
            Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
            {
                var selectedItems = e.NewValue;
                // Needs hour, separator and minute. With fewer entries nothing is written and the
                // picker stays open.
                if (selectedItems != null && selectedItems.Count > 2)
                {
                    // int.Parse throws on a null or non-numeric entry, and that exception occurs
                    // inside the timer callback.
                    int selectedHour = int.Parse(selectedItems[0] as string);
                    int selectedMinute = int.Parse(selectedItems[2] as string);
            
                    // An hour of 24 means midnight and discards the minutes: 24 and 30 gives
                    // TimeSpan(24,0,0), one full day. By contrast, 7 and 45 gives 07:45.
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

        #endregion

        #region Dependency Property callbacks

        /// <summary>
        /// Property to determine if communication with gateway failed so visibility should be visible.
        /// </summary>
        public bool IsDisconnectedVisible
        {
            get => (bool)GetValue(IsDisconnectedVisibleProperty);
            set => SetValue(IsDisconnectedVisibleProperty, value);
        }

        /// <summary>
        /// Method called when <see cref="IsDisconnectedVisible"/> BindableProperty changes.
        /// </summary>
        /// <param name="bindable">Bindable that raised the event.</param>
        /// <param name="oldValue">Previous Value</param>
        /// <param name="newValue">Updated Value</param>
        private static void OnIsDisconnectedVisible(BindableObject bindable, object oldValue, object newValue)
        {
            // Ignores calls for other bindable types and values that are not bool.
            if (!(bindable is OffModeView offModeView) || !(newValue is bool)) return;

            var newBooleanValue = (bool)newValue;
            // When true, both items are removed before the disconnect item is added, so repeated
            // calls never leave duplicates. When false, EmptyToolbarItem goes back and the overlay
            // is removed.
            if (newBooleanValue)
            {
                offModeView.ToolbarItems.Remove(offModeView._disconnectToolBarItem);
                offModeView.ToolbarItems.Remove(offModeView.EmptyToolbarItem);
                offModeView.ToolbarItems.Add(offModeView._disconnectToolBarItem);
            }
            else
            {
                offModeView.ToolbarItems.Remove(offModeView.EmptyToolbarItem);
                offModeView.ToolbarItems.Remove(offModeView._disconnectToolBarItem);
                offModeView.ToolbarItems.Add(offModeView.EmptyToolbarItem);
                offModeView._layoutGrid.Children.Remove(offModeView._disconnectedView);
            }
        }

        /// <summary>
        /// Only the overlay is removed. The disconnect toolbar item stays, so the user can open the
        /// overlay again.
        /// </summary>
        private void OnCloseClicked(object sender, EventArgs arg)
        {
            _layoutGrid.Children.Remove(_disconnectedView);
        }

        #endregion
    }
}
