/*
 * Builds a wizard page on which the user sets away, home and night temperatures, each shown on a
 * large button whose text and colour are bound to a view model resolved from the Autofac
 * container. Tapping a button opens a Syncfusion dialog picker preset to the current value. OK
 * writes the parsed choice back to the view model, and Cancel only closes the picker. The three
 * pickers are built when the page appears, bound to the heating item lists. The first Next tap
 * runs NextCommand and rebuilds them against the cooling lists; the second runs NextCommand again
 * and resets the cycle.
 */
using System;
using Xamarin.Forms;
using Autofac;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using System.Globalization;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Commons;
using Galsarel.App.LibPages.Commons.Infrastructure;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Converters;
using Galsarel.App.LibPages.Commons.Controls.Pickers;
using Galsarel.App.LibPages.ViewModel;
using Galsarel.App.LibPages.Wizard.ViewModels;

namespace Galsarel.App.LibPages.Wizard.Views
{
    public class ResetTemperatureView : ViewBase
    {
        #region Private Members

        /// <summary>
        /// True while the pickers are bound to the heating lists, so the next Next tap runs
        /// NextCommand and then rebinds them to the cooling lists. False while they are bound to
        /// the cooling lists.
        /// </summary>
        private bool _initialDisplay;
        private readonly ResetTemperatureViewModel _vm;
        /// <summary>
        /// Picker fields stay null until OnAppearing, and again after DisposePicker. The button
        /// handlers check for null, so taps in those windows do nothing.
        /// </summary>
        private SyncFTemperaturePicker _outPicker;
        private SyncFTemperaturePicker _inPicker;
        private SyncFTemperaturePicker _nightPicker;

        private readonly DefaultButton _btnNext;
        private readonly Grid _contentGrid;

        #endregion

        public ResetTemperatureView()
        {
            // The view model comes from the container rather than being created here. The OK
            // handler and the Next handler both read and write it.
            _vm = Bootstrapper.Instance.Container.Resolve<ResetTemperatureViewModel>();

            BindingContext = _vm;
            Title = AppResources.WIZARD_THERMOSTAT_PROGRAMS;

            var lblHeader = new LabelLibPages
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };
            lblHeader.SetBinding(Label.TextProperty, "ResetTitle");

            var outLabel = new LabelLibPages
            {
                Text = AppResources.WIZARD_SETTEMPERATURE_PROGRAM_AWAY,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            // The away, home and night buttons are built the same way. Each shows its bound
            // decimal through SyncFusionDecimalToString and takes its background from the matching
            // colour property.
            var btnOutTemperature = new DefaultButton(ImageOrientation.RightTop)
            {
                HeightRequest = 60,
                WidthRequest = 200,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 30,
                TextColor = Color.White
            };
            btnOutTemperature.SetBinding(DefaultButton.TextProperty, new Binding("SelectedAwayTemperature", BindingMode.Default, new SyncFusionDecimalToString(), null));
            btnOutTemperature.SetBinding(VisualElement.BackgroundColorProperty, "SelectedAwayColor");
            btnOutTemperature.Clicked += (s, e) =>
            {
                if (_outPicker != null)
                {
                    // The value is split into the three picker columns: whole part, the current UI
                    // culture's decimal separator, and the fractional part returned by
                    // Utils.GetDecimalPart. Setting SelectedItem before IsOpen makes the dialog
                    // open on the current temperature.
                    var beforeDecimal = Math.Floor(_vm.SelectedAwayTemperature);
                    var afterDecimal = Utils.GetDecimalPart(_vm.SelectedAwayTemperature);

                    _outPicker.SelectedItem = new ObservableCollection<object>
                    {
                        beforeDecimal.ToString(),
                        CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator,
                        afterDecimal.ToString()
                    };
                    _outPicker.IsOpen = true;
                }
            };

            var inLabel = new LabelLibPages
            {
                Text = AppResources.WIZARD_SETTEMPERATURE_PROGRAM_HOME,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            var btnInTemperature = new DefaultButton(ImageOrientation.RightTop)
            {
                HeightRequest = 60,
                WidthRequest = 200,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 30,
                TextColor = Color.White
            };
            btnInTemperature.SetBinding(DefaultButton.TextProperty, new Binding("SelectedHomeTemperature", BindingMode.Default, new SyncFusionDecimalToString(), null));
            btnInTemperature.SetBinding(VisualElement.BackgroundColorProperty, "SelectedHomeColor");
            btnInTemperature.Clicked += (s, e) =>
            {
                if (_inPicker != null)
                {
                    var beforeDecimal = Math.Floor(_vm.SelectedHomeTemperature);
                    var afterDecimal = Utils.GetDecimalPart(_vm.SelectedHomeTemperature);

                    _inPicker.SelectedItem = new ObservableCollection<object>
                    {
                        beforeDecimal.ToString(),
                        CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator,
                        afterDecimal.ToString()
                    };
                    _inPicker.IsOpen = true;
                }
            };

            var nightLabel = new LabelLibPages
            {
                Text = AppResources.WIZARD_SETTEMPERATURE_PROGRAM_NIGHT,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            var btnNightTemperature = new DefaultButton(ImageOrientation.RightTop)
            {
                HeightRequest = 60,
                WidthRequest = 200,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 30,
                TextColor = Color.White
            };
            btnNightTemperature.SetBinding(DefaultButton.TextProperty, new Binding("SelectedNightTemperature", BindingMode.Default, new SyncFusionDecimalToString(), null));
            btnNightTemperature.SetBinding(VisualElement.BackgroundColorProperty, "SelectedNightColor");
            btnNightTemperature.Clicked += (s, e) =>
            {
                if (_nightPicker != null)
                {
                    var beforeDecimal = Math.Floor(_vm.SelectedNightTemperature);
                    var afterDecimal = Utils.GetDecimalPart(_vm.SelectedNightTemperature);

                    _nightPicker.SelectedItem = new ObservableCollection<object>
                    {
                        beforeDecimal.ToString(),
                        CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator,
                        afterDecimal.ToString()
                    };
                    _nightPicker.IsOpen = true;
                }
            };

            // Its Clicked handler is attached in OnAppearing and detached in OnDisappearing, not
            // here. Pairing the two keeps exactly one subscription however often the page
            // reappears.
            _btnNext = new DefaultButton(ImageOrientation.RightTop)
            {
                FullSize = true,
                AutomationId = "_btnNext",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
            };
            _btnNext.SetBinding(DefaultButton.SourceProperty, "ButtonImage");

            var backImage = new Image
            {
                Source = ImageSource.FromFile("background.png"),
                Aspect = Aspect.Fill
            };

            // Rows 0, 1–2, 4–5, 7–8 and 11 hold the header, the three label/button pairs and Next.
            // The 10-unit rows 3, 6 and 9 receive the pickers. The star row pushes Next to the
            // bottom.
            var contentGrid = new Grid
            {
                Margin = new Thickness(15, 15, 15, 35),
                RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = 40 },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = 10 },
                    new RowDefinition { Height = 40 },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = 10 },
                    new RowDefinition { Height = 40 },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = 10 },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto },
                }
            };

            _contentGrid = contentGrid;
            _contentGrid.Children.Add(lblHeader, 0, 0);
            _contentGrid.Children.Add(outLabel, 0, 1);
            _contentGrid.Children.Add(btnOutTemperature, 0, 2);
            _contentGrid.Children.Add(inLabel, 0, 4);
            _contentGrid.Children.Add(btnInTemperature, 0, 5);
            _contentGrid.Children.Add(nightLabel, 0, 7);
            _contentGrid.Children.Add(btnNightTemperature, 0, 8);
            _contentGrid.Children.Add(_btnNext, 0, 11);

            var mainGrid = new ScrollView
            {
                Content = _contentGrid
            };

            // Both children share the single cell of this grid. The scroll view is added second,
            // so it is drawn over the background image.
            var resultGrid = new Grid();
            resultGrid.Children.Add(backImage);
            resultGrid.Children.Add(mainGrid);

            Content = resultGrid;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // InitializePicker only builds a picker whose field is null, so pickers left over from
            // a previous appearance are not duplicated.
            InitializeAllPickers();

            _btnNext.Clicked += OnNextCommand;

            // Each appearance restarts on the heating step.
            _initialDisplay = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Each picker is closed, unhooked, removed from the grid and disposed. Its field is
            // nulled so that the next OnAppearing builds fresh ones.
            DisposePicker(ref _outPicker);
            DisposePicker(ref _inPicker);
            DisposePicker(ref _nightPicker);

            _btnNext.Clicked -= OnNextCommand;

            _initialDisplay = true;
        }

        private void InitializeAllPickers()
        {
            // The last argument is the content grid row the picker is placed in.
            InitializePicker(ref _outPicker, PickerType.Out, "HeatingAwayTemperatureItems", AppResources.WIZARD_SETTEMPERATURE_PROGRAM_AWAY, 3);
            InitializePicker(ref _inPicker, PickerType.In, "HeatingHomeTemperatureItems", AppResources.WIZARD_SETTEMPERATURE_PROGRAM_HOME, 6);
            InitializePicker(ref _nightPicker, PickerType.Night, "HeatingNightTemperatureItems", AppResources.WIZARD_SETTEMPERATURE_PROGRAM_NIGHT, 9);
        }

        /// <summary>
        /// The picker is passed by ref so that the new instance is stored straight into the
        /// caller's field. The itemSource string is a binding path on the view model, which lets
        /// the same method serve both the heating and the cooling lists.
        /// </summary>
        private void InitializePicker(ref SyncFTemperaturePicker picker, PickerType pickerType, string itemSource, string headerText, int gridPosition)
        {
            if (picker == null)
            {
                picker = new SyncFTemperaturePicker(Syncfusion.SfPicker.XForms.PickerMode.Dialog, pickerType)
                {
                    HeaderText = headerText
                };
                picker.SetBinding(Syncfusion.SfPicker.XForms.SfPicker.ItemsSourceProperty, itemSource);

                // Looping is turned off when any one of the six item lists, heating or cooling,
                // holds exactly one entry, not only the list this picker binds to. A null list
                // never matches.
                if (_vm.HeatingNightTemperatureItems?.Count == 1 ||
                    _vm.HeatingAwayTemperatureItems?.Count == 1 ||
                    _vm.HeatingHomeTemperatureItems?.Count == 1 ||
                    _vm.CoolingNightTemperatureItems?.Count == 1 ||
                    _vm.CoolingAwayTemperatureItems?.Count == 1 ||
                    _vm.CoolingHomeTemperatureItems?.Count == 1)
                {
                    picker.EnableLooping = false;
                }

                // These subscriptions are removed in DisposePicker. Every picker built here must
                // go through it before its field is reused.
                picker.CustomOkButtonClicked += OnTemperaturePickerOkButtonClicked;
                picker.CustomCancelButtonClicked += OnPickerCancelButtonClicked;

                _contentGrid.Children.Add(picker, 0, gridPosition);
            }
        }

        /// <summary>
        /// A null field is left untouched, so disposing twice, or before anything was built, is
        /// harmless.
        /// </summary>
        private void DisposePicker(ref SyncFTemperaturePicker picker)
        {
            if (picker != null)
            {
                picker.IsOpen = false;
                picker.CustomOkButtonClicked -= OnTemperaturePickerOkButtonClicked;
                picker.CustomCancelButtonClicked -= OnPickerCancelButtonClicked;
                _contentGrid.Children.Remove(picker);
                picker.Dispose();
                picker = null;
            }
        }

        private void OnTemperaturePickerOkButtonClicked(object sender, ButtonSelectionChangedEventArgs e)
        {
            // The handling runs once, 200 ms after OK, because the callback returns false. It runs
            // on the UI thread through Device.StartTimer.
            Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
            {
                if (sender is SyncFTemperaturePicker picker)
                {
                    var newValues = e.NewValue;
                    // Only columns 0 and 2 are used; the middle column is the separator and is
                    // replaced by the culture's own. For example, "21" and "5" with a comma
                    // separator give "21,5", which parses to 21.5. If NewValue is null, the string
                    // is just the separator, TryParse fails, and the view model is left unchanged.
                    var newValue = $"{newValues?[0]}{CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator}{newValues?[2]}";

                    // PickerType is fixed when the picker is built, so it identifies which
                    // temperature this picker edits. It does not depend on whether the picker is
                    // bound to heating or cooling items.
                    switch (picker.PickerType)
                    {
                        case PickerType.Out:
                            if (decimal.TryParse(newValue, NumberStyles.Number, CultureInfo.CurrentUICulture, out decimal out_newValue))
                            {
                                _vm.SelectedAwayTemperature = out_newValue;
                            }
                            break;

                        case PickerType.In:
                            if (decimal.TryParse(newValue, NumberStyles.Number, CultureInfo.CurrentUICulture, out decimal in_newValue))
                            {
                                _vm.SelectedHomeTemperature = in_newValue;
                            }
                            break;

                        case PickerType.Night:
                            if (decimal.TryParse(newValue, NumberStyles.Number, CultureInfo.CurrentUICulture, out decimal night_newValue))
                            {
                                _vm.SelectedNightTemperature = night_newValue;
                            }
                            break;

                        default:
                            break;
                    }

                    // The picker closes even when parsing failed.
                    picker.IsOpen = false;
                }
                return false;
            });
        }

        private void OnNextCommand(object sender, EventArgs e)
        {
            // Taps are ignored while IsOperationRunning is set. SetToFalseIsOperationRunning
            // releases that guard at the end of the method.
            if (sender is DefaultButton && !IsOperationRunning)
            {
                IsOperationRunning = true;

                if (_initialDisplay)
                {
                    // The heating pickers are torn down before NextCommand runs. Because their
                    // fields are now null, the calls below create new pickers bound to the cooling
                    // lists.
                    DisposePicker(ref _outPicker);
                    DisposePicker(ref _inPicker);
                    DisposePicker(ref _nightPicker);

                    _vm?.NextCommand?.Execute(null);

                    InitializePicker(ref _outPicker, PickerType.Out, "CoolingAwayTemperatureItems", AppResources.WIZARD_SETTEMPERATURE_PROGRAM_AWAY, 3);
                    InitializePicker(ref _inPicker, PickerType.In, "CoolingHomeTemperatureItems", AppResources.WIZARD_SETTEMPERATURE_PROGRAM_HOME, 6);
                    InitializePicker(ref _nightPicker, PickerType.Night, "CoolingNightTemperatureItems", AppResources.WIZARD_SETTEMPERATURE_PROGRAM_NIGHT, 9);

                    // The next tap takes the else branch.
                    _initialDisplay = false;
                }
                else
                {
                    // On this second tap the pickers are not rebuilt; they stay bound to the
                    // cooling lists.
                    _vm?.NextCommand?.Execute(null);
                    _initialDisplay = true;
                }

                SetToFalseIsOperationRunning(1000);
            }
        }

        private void OnPickerCancelButtonClicked(object sender, EventArgs e)
        {
            // Cancel only closes the dialog, so the view model keeps its previous value.
            if (sender is Syncfusion.SfPicker.XForms.SfPicker picker)
            {
                picker.IsOpen = false;
            }
        }

    }
}
