/*
 * Builds a list of devices in which each row shows either a device's name with an edit button, an
 * on/off switch and a delete button, or, while the row item's IsInEditMode is true, an entry with
 * confirm and cancel buttons. Row widgets bind to properties of the item. Button clicks either
 * change the item directly (entering, confirming or cancelling a name edit) or pass their
 * parameter to commands the page binds to this view. Delete and switch taps share one busy flag
 * that blocks repeat taps until a timer clears it one second after the action. Taps on a row whose
 * controls are disabled land on transparent covers and go to the geolocation consent command
 * instead.
 */
using System;
using System.Windows.Input;

using System.Threading.Tasks;

using Xamarin.Forms;

using Galsarel.App.Common.Helpers;
using Xamarin.Forms.Xaml;

using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Commons.Controls.PopUps;
using Galsarel.App.LibPages.Commons.Controls.Switches;
using Galsarel.App.LibPages.Commons.Converters;

namespace Galsarel.App.LibPages.Commons.Controls
{
	public class DevicesListView : ListView
    {
        /// <summary>
        /// Shared by DeleteClicked and OnSwitchSelectionClicked: while true, a second tap on either
        /// control in any row is ignored, and only the timer in SetToFalseIsProcessRunning clears
        /// it.
        /// </summary>
        private bool _isProcessRunning = false;
        private readonly IKeyboardHelper _keyboardHelper;

        public DevicesListView()
        {
            // Calls on this field use ?. in the edit handlers, so hiding the keyboard is skipped
            // when no helper is resolved.
            _keyboardHelper = DependencyService.Get<IKeyboardHelper>();

            BackgroundColor = Color.Transparent;
            VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            // Clears the selection at once so rows never stay highlighted; setting null raises
            // ItemSelected again, and the null check stops that second call from looping.
            ItemSelected += (sender, e) => {
                 if (SelectedItem != null) {
                     SelectedItem = null;
                 }
            };
            // The template runs once per created cell, so each row gets its own controls, while
            // the handlers below are instance methods shared by all rows.
            ItemTemplate = new DataTemplate(() =>
            {
                #region LabelDeviceName
                var lblDeviceName = new LabelLibPages
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                lblDeviceName.SetBinding(Label.TextProperty, new Binding("Name", BindingMode.TwoWay));
                #endregion


                #region EntryEditDeviceName
                var editEntryDeviceName = new EntryLibPages
                {
                    BackgroundColor = BelsavoColor.Gray20,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    MaxLenght = 40
                };
                // EditName is a separate buffer from Name, so typing does not change the shown
                // label until ConfirmEditClicked copies it across.
                editEntryDeviceName.SetBinding(Entry.TextProperty, new Binding("EditName", BindingMode.TwoWay));

                if (Device.RuntimePlatform == Device.Android)
                {
                    editEntryDeviceName.UnhookFromFocusedEvents();
                }

                #endregion


                #region imgDelete
                var imgDelete = new ImageButton
                {
                    Source = "img_basket.png",
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 0, 0, 0),
                    ClickCommand = new Command(async(p) =>
                    {
                        await DeleteClicked(p);
                    }),
                    HasOpacityBinding = true
                };

                // Enabled state and opacity follow the same item flag, so a row whose
                // IsDeleteEnabled is false shows a dimmed, inert delete button.
                imgDelete.SetBinding(ImageButton.IsEnabledProperty, new Binding("IsDeleteEnabled"));
                imgDelete.SetBinding(ImageButton.OpacityProperty, new Binding("IsDeleteEnabled", converter: new BoolToOpacityConverter()));
                #endregion


                #region imgEdit
                var imgEdit = new ImageButton
                {
                    Source = "program_edit.png",
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 0, 0, 0),
                    ClickCommand = new Command(EditDeviceNameClicked),
                    HasOpacityBinding = true
                };

                // The edit button is gated by IsEnabledWithControl, a different item flag from the
                // one gating delete.
                imgEdit.SetBinding(ImageButton.IsEnabledProperty, new Binding("IsEnabledWithControl"));
                imgEdit.SetBinding(ImageButton.OpacityProperty, new Binding("IsEnabledWithControl", converter: new BoolToOpacityConverter()));
                #endregion

                #region Cover tapped
                // Transparent label laid over the edit button in column 0. When IsControlEnabled
                // is true the label is input-transparent and taps reach the button; when false it
                // catches them and CoverTapped runs instead.
                var editCover = new Label();
                editCover.SetBinding(Label.InputTransparentProperty, new Binding("IsControlEnabled"));

                // One recognizer is shared by both covers, so taps on either route to CoverTapped.
                var tapCover = new TapGestureRecognizer();
                editCover.GestureRecognizers.Add(tapCover);
                tapCover.Tapped += CoverTapped;
                #endregion

                #region imgConfirmEdit
                var imgConfirmEdit = new ImageButton
                {
                    Source = "confirm.png",
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 0, 0, 0),
                    ClickCommand = new Command(ConfirmEditClicked)
                };
                #endregion

                #region imgCancelEdit
                var imgCancelEdit = new ImageButton
                {
                    Source = "cancel.png",
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 0, 0, 0)
                };
                imgCancelEdit.ClickCommand = new Command(EditDeviceNameCancelClicked);
                #endregion

                #region SyncFusion Switch

                var sfDeviceEnabled = new SyncFSwitch
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };

                sfDeviceEnabled.SetBinding(SyncFSwitch.IsEnabledProperty, new Binding("IsControlEnabled"));
                sfDeviceEnabled.SetBinding(SyncFSwitch.OpacityProperty, new Binding("IsControlEnabled", converter: new BoolToOpacityConverter()));
                // TwoWay through BoolToIntConverter, so when OnSwitchSelectionClicked changes
                // SelectedIndex the new value flows back into the item's IsEnabled.
                sfDeviceEnabled.SetBinding(SyncFSwitch.SelectedIndexProperty, new Binding("IsEnabled", BindingMode.TwoWay, converter: new BoolToIntConverter()));

                // Invisible button stacked above the switch in the same cell so taps go to
                // OnSwitchSelectionClicked, which guards against repeats, rather than straight to
                // the switch. Its size copies the switch's requested size as read at this moment.
                var sfDeviceEnabledOnclick = new Button
                {
                    HeightRequest = sfDeviceEnabled.HeightRequest,
                    WidthRequest = sfDeviceEnabled.WidthRequest,
                    BackgroundColor = Color.Transparent,
                    BorderColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Command = new Command(() => OnSwitchSelectionClicked(sfDeviceEnabled))
                };

                // Topmost layer over the switch; placed in column 2 with a span of 2, it also
                // covers the delete button in column 3, so a row with IsControlEnabled false sends
                // taps on both to CoverTapped.
                var sfDeviceEnabledCover = new Label();
                sfDeviceEnabledCover.SetBinding(Label.InputTransparentProperty, new Binding("IsControlEnabled"));
                sfDeviceEnabledCover.GestureRecognizers.Add(tapCover);
                #endregion

                #region gridConnected
                var gridConnected = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition()
                        {
                            // Star ratios 1:6:2:1 split the width: with 300 units left after
                            // padding, edit gets 30, name 180, switch 60 and delete 30.
                            Width = new GridLength(1, GridUnitType.Star)
                        },
                        new ColumnDefinition()
                        {
                            Width = new GridLength(6, GridUnitType.Star)
                        },
                        new ColumnDefinition()
                        {
                            Width = new GridLength(2, GridUnitType.Star)
                        },
                        new ColumnDefinition()
                        {
                            Width = new GridLength(1, GridUnitType.Star)
                        }
                    },
                    BackgroundColor = Color.Transparent
                };
                // Within a cell, later children sit on top, which is why each cover is added after
                // the control it shields.
                gridConnected.Children.Add(imgEdit, 0, 0);
                gridConnected.Children.Add(editCover, 0, 0);
                gridConnected.Children.Add(lblDeviceName, 1, 0);
                gridConnected.Children.Add(sfDeviceEnabled, 2, 0);
                gridConnected.Children.Add(sfDeviceEnabledOnclick, 2, 0);
                gridConnected.Children.Add(sfDeviceEnabledCover, 2, 0);
                Grid.SetColumnSpan(sfDeviceEnabledCover, 2);
                gridConnected.Children.Add(imgDelete, 3, 0);
                // Both grids share one cell of gridRoot; this one's visibility comes from
                // IsInEditMode through NegationConverter while gridEditMode binds it directly, so
                // the row swaps between its normal and edit layout as the flag changes.
                gridConnected.SetBinding(Grid.IsVisibleProperty, new Binding("IsInEditMode", converter: new NegationConverter()));

                #endregion


                #region gridEditMode
                var gridEditMode = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition()
                        {
                            // Fixed 50-unit columns hold the confirm and cancel buttons; the entry
                            // takes the remaining width.
                            Width = 50
                        },
                        new ColumnDefinition()
                        {
                            Width = new GridLength(1, GridUnitType.Star)
                        },
                        new ColumnDefinition()
                        {
                            Width = 50
                        }
                    },
                    BackgroundColor = Color.Transparent
                };
                gridEditMode.Children.Add(imgConfirmEdit, 0, 0);
                gridEditMode.Children.Add(editEntryDeviceName, 1, 0);
                gridEditMode.Children.Add(imgCancelEdit, 2, 0);
                gridEditMode.SetBinding(Grid.IsVisibleProperty, new Binding("IsInEditMode"));
                #endregion

                //ROOT
                var gridRoot = new Grid
                {
                    Padding = new Thickness(16, 0, 16, 0)
                };
                gridRoot.Children.Add(gridConnected, 0, 0);
                gridRoot.Children.Add(gridEditMode, 0, 0);


                return new ViewCell { View = gridRoot };
            });
        }

        #region CheckConsentCommand
        /// <summary>
        /// Unlike the other commands here, this one is checked with CanExecute before running; the
        /// tapped cover is passed as the parameter.
        /// </summary>
        private void CoverTapped(object sender, EventArgs e)
        {
            if (CheckGeolocationConsentCommand != null && CheckGeolocationConsentCommand.CanExecute(sender))
            {
                CheckGeolocationConsentCommand.Execute(sender);
            }
        }

        #endregion

        #region Delete command

        /// <summary>
        /// Set by the page; DeleteClicked runs it only after the warning popup returns true.
        /// </summary>
        public static readonly BindableProperty DeleteCommandProperty = BindableProperty.Create(nameof(DeleteCommand), typeof(ICommand), typeof(DevicesListView), null, defaultBindingMode: BindingMode.OneWay);

        public ICommand DeleteCommand
        {
            get
            {
                return (ICommand)GetValue(DeleteCommandProperty);
            }
            set
            {
                SetValue(DeleteCommandProperty, value);
            }
        }

        #endregion

        #region ConfirmEdit command

        /// <summary>
        /// Runs after ConfirmEditClicked has copied the edited name into the item.
        /// </summary>
        public static readonly BindableProperty ConfirmEditCommandProperty = BindableProperty.Create(nameof(ConfirmEditCommand), typeof(ICommand), typeof(DevicesListView), null, defaultBindingMode: BindingMode.OneWay);

        public ICommand ConfirmEditCommand
        {
            get
            {
                return (ICommand)GetValue(ConfirmEditCommandProperty);
            }
            set
            {
                SetValue(ConfirmEditCommandProperty, value);
            }
        }

        #endregion

        #region Switch Command
        /// <summary>
        /// Registered under the name DeviceEnableToggle; runs with the row item each time the
        /// switch is flipped through its overlay button.
        /// </summary>
        public static readonly BindableProperty DeviceEnableToggleCommandProperty = BindableProperty.Create("DeviceEnableToggle", typeof(ICommand), typeof(DevicesListView), null, defaultBindingMode: BindingMode.OneWay);

        public ICommand DeviceEnableToggleCommand
        {
            get
            {
                return (ICommand)GetValue(DeviceEnableToggleCommandProperty);
            }
            set
            {
                SetValue(DeviceEnableToggleCommandProperty, value);
            }
        }
        #endregion

        #region Geolocation consent popUp Command
        public static readonly BindableProperty CheckGeolocationConsentCommandProperty = BindableProperty.Create("CheckGeolocationConsent", typeof(ICommand), typeof(DevicesListView), null, defaultBindingMode: BindingMode.OneWay);

        public ICommand CheckGeolocationConsentCommand
        {
            get
            {
                return (ICommand)GetValue(CheckGeolocationConsentCommandProperty);
            }
            set
            {
                SetValue(CheckGeolocationConsentCommandProperty, value);
            }
        }

        #endregion

        #region Delete button Clicked

        /// <summary>
        /// Public and async so the delete button's command can await it. The busy flag is set
        /// before the popup opens and cleared one second after it closes, so repeated taps during
        /// or just after the dialog are ignored.
        /// </summary>
        public async Task DeleteClicked(object param)
        {
            if (!_isProcessRunning)
            {
                _isProcessRunning = true;
                var popUp = new SyncFusionAlert(
                    AppResources.ALERT_WARNING_LP,
                    AppResources.DELETE_DEVICE_WARNING,
                    AppResources.OK,
                    AppResources.CANCEL);

                // DeleteCommand runs only when ShowAsync returns true, with the same parameter the
                // button passed; otherwise it is skipped but the reset timer still starts.
                if (await popUp.ShowAsync())
                {
                    DeleteCommand?.Execute(param);
                }

                SetToFalseIsProcessRunning(1000);
            }
        }
        #endregion

        #region Edit Button Clicked

        /// <summary>
        /// Seeds the edit buffer with the current name before showing the edit row, so text left
        /// from a cancelled edit is discarded. Parameters that are not a DeviceListViewItem are
        /// ignored.
        /// </summary>
        public void EditDeviceNameClicked(object param)
        {
            if (param is DeviceListViewItem)
            {
                ((DeviceListViewItem)param).EditName = ((DeviceListViewItem)param).Name;
                ((DeviceListViewItem)param).IsInEditMode = true;
            }
        }

        /// <summary>
        /// Leaving edit mode and copying EditName into Name updates the label through its binding.
        /// ConfirmEditCommand runs even when the parameter is not a DeviceListViewItem.
        /// </summary>
        public void ConfirmEditClicked(object param)
        {
            if (param is DeviceListViewItem)
            {
                ((DeviceListViewItem)param).IsInEditMode = false;
                ((DeviceListViewItem)param).Name = ((DeviceListViewItem)param).EditName;

                _keyboardHelper?.HideKeyboard();
            }

            ConfirmEditCommand?.Execute(param);
        }

        /// <summary>
        /// Leaves Name untouched; the typed text stays in EditName until the next
        /// EditDeviceNameClicked overwrites it.
        /// </summary>
        public void EditDeviceNameCancelClicked(object param)
        {
            if (param is DeviceListViewItem)
            {
                ((DeviceListViewItem)param).IsInEditMode = false;

                _keyboardHelper?.HideKeyboard();
            }
        }
        #endregion

        #region Switch Clicked
        /// <summary>
        /// Flips the switch between index 0 and 1 itself, so 0 becomes 1 and anything else becomes
        /// 0, then passes the switch's BindingContext, the row item, to DeviceEnableToggleCommand.
        /// The busy flag is set even when sfSwitch is null, so the timer still runs.
        /// </summary>
        private void OnSwitchSelectionClicked(SyncFSwitch sfSwitch)
        {
            if (!_isProcessRunning)
            {
                _isProcessRunning = true;
                if (sfSwitch != null)
                {
                    if (sfSwitch.SelectedIndex == 0)
                    {
                        sfSwitch.SelectedIndex = 1;
                        DeviceEnableToggleCommand?.Execute(sfSwitch.BindingContext);
                    }
                    else
                    {
                        sfSwitch.SelectedIndex = 0;
                        DeviceEnableToggleCommand?.Execute(sfSwitch.BindingContext);
                    }
                }

                SetToFalseIsProcessRunning(1000);
            }
        }

        /// <summary>
        /// Device.StartTimer invokes the callback on the UI thread after the delay; returning false
        /// stops it after that one run, so the flag is cleared once per call.
        /// </summary>
        private void SetToFalseIsProcessRunning(int delayInMilliseconds)
        {
            Device.StartTimer(TimeSpan.FromMilliseconds(delayInMilliseconds), () =>
             {
                 _isProcessRunning = false;
                 return false;
             });
        }

        #endregion
    }
}
