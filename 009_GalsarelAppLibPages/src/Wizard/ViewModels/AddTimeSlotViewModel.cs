/*
 * Lets the user define one time slot in a wizard program: a start and end time plus one of four
 * temperature presets, each shown with its temperature and a heating or cooling color. The owner
 * must pass a TimelineItemsDataProvider to SetDataProvider before the page is shown, because
 * OnShowEvent loads the temperatures from it straight away. While the page is visible, the model
 * listens to IConnectionService.ConfigurationChanged and reloads the temperatures when its
 * gateway's unit changes. Confirm checks the times, adds the interval to the provider as either a
 * daily slot or a single-day slot, and on success focuses the new slot in EditDayViewModel, saves,
 * and notifies the calling page.
 */
namespace Galsarel.App.LibPages.Wizard.ViewModels
{
    using System;
    using System.Globalization;
    using System.Windows.Input;
    using Autofac;
    using Galsarel.App.Common;
    using Galsarel.App.Common.CustomApp;
    using Service.Helpers;
    using Managers;
    using Xamarin.Forms;
    using Localization;
    using Navigation;
    using ViewModel;
    using XmlStoreData;
    using Commons.Enums;
    using Common;
    using Service;

    public class AddTimeSlotViewModel : WizardViewModelBase
    {
        private string errorText = string.Empty;
        private string homeTempValue;
        private string offTempValue;
        private string awayTempValue;
        private string nightTempValue;
        private Color onColorOffValue;
        private Color onColorHomeValue;
        private Color onColorAwayValue;
        private Color onColorNightValue;
        private bool offSelected;
        private bool homeSelected;
        private bool awaySelected;
        private bool nightSelected;
        /// <summary>
        /// Read from the thermostat configuration on show and on configuration changes; when false,
        /// LoadTemperatureInformation passes the provider values through CelsiusToFahrenheit before
        /// formatting them.
        /// </summary>
        private bool isCelsius;
        private TimeSpan selectedStartTime;
        private TimeSpan selectedEndTime;
        /// <summary>
        /// Null until SetDataProvider runs; LoadTemperatureInformation and Confirm both dereference
        /// it.
        /// </summary>
        private TimelineItemsDataProvider dataProvider;
        private readonly IConnectionService _connectionService;
        /// <summary>
        /// Gateway captured when the page is shown; OnConfigurationChanged ignores events for any
        /// other gateway.
        /// </summary>
        private int _gatewayID;

        public AddTimeSlotViewModel(INavigator navigator)
        {
            Navigator = navigator;
            _connectionService = DependencyService.Get<IConnectionService>();

            // Both commands report CanExecute false while IsOperationRunning is set, which Confirm
            // and Back raise at the start.
            ConfirmCommand = new Command(Confirm, () => { return !IsOperationRunning; });
            BackCommand = new Command(Back, () => { return !IsOperationRunning; });

            // The setters also fill the hour and minute strings, so the pickers start at 10 and 00
            // to 11 and 00 rather than with empty text.
            SelectedEndTime = new TimeSpan(11, 0, 0);
            SelectedStartTime = new TimeSpan(10, 0, 0);

            // The Off choice is selected at first, which GetSelectedTemperaturePreset turns into
            // the Protection preset.
            OffSelected = true;
        }

        protected override void OnShowEvent()
        {
            base.OnShowEvent();

            _gatewayID = Common.cAppData.Instance.GatewayID;
            // Subscribed here and removed in OnDissapearing, so configuration updates reach the
            // model only while the page is shown.
            _connectionService.ConfigurationChanged += OnConfigurationChanged;


            ErrorText = string.Empty;
            // The unit for the current user, plant and gateway is read before the first load, so
            // LoadTemperatureInformation formats values in the matching scale.
            ThermostatConfigurationProvider provider = new ThermostatConfigurationProvider(cAppDataLogin.Instance.User, cAppData.Instance.PlantID, _gatewayID);
            isCelsius = provider.IsCelsius;
            LoadTemperatureInformation();
        }

        protected override void OnDissapearing()
        {
            base.OnDissapearing();

            _connectionService.ConfigurationChanged -= OnConfigurationChanged;
        }

        public ICommand ConfirmCommand { get; set; }

        public ICommand BackCommand { get; set; }

        public bool OffSelected
        {
            get
            {
                return offSelected;
            }

            // The four Selected properties work as one radio group. Setting true stores the flag
            // and then clears the other three. Setting false is stored only if another flag is
            // already true, so the last selected preset cannot be switched off. PropertyChanged
            // fires in both cases, so a switch the user turned off goes back on. Example: with
            // only Off selected, setting OffSelected to false leaves it true.
            set
            {
                if (value)
                {
                    offSelected = value;
                    HomeSelected = false;
                    AwaySelected = false;
                    NightSelected = false;
                }
                else
                {
                    if (HomeSelected || AwaySelected || NightSelected)
                    {
                        offSelected = value;
                    }
                }

                OnPropertyChanged("OffSelected");
            }
        }

        public bool HomeSelected
        {
            get { return homeSelected; }

            set
            {
                // The own flag is stored before the others are cleared, because each cleared
                // setter accepts false only while another flag is true; clearing them first would
                // leave the old selection stuck on.
                if (value)
                {
                    homeSelected = value;
                    OffSelected = false;
                    AwaySelected = false;
                    NightSelected = false;
                }
                else
                {
                    if (OffSelected || AwaySelected || NightSelected)
                    {
                        homeSelected = value;
                    }
                }

                OnPropertyChanged("HomeSelected");
            }
        }

        public bool AwaySelected
        {
            get { return awaySelected; }

            set
            {
                if (value)
                {
                    awaySelected = value;
                    HomeSelected = false;
                    OffSelected = false;
                    NightSelected = false;
                }
                else
                {
                    if (OffSelected || HomeSelected || NightSelected)
                    {
                        awaySelected = value;
                    }
                }

                OnPropertyChanged("AwaySelected");
            }
        }

        public bool NightSelected
        {
            get { return nightSelected; }

            set
            {
                if (value)
                {
                    nightSelected = value;
                    HomeSelected = false;
                    AwaySelected = false;
                    OffSelected = false;
                }
                else
                {
                    if (HomeSelected || AwaySelected || OffSelected)
                    {
                        nightSelected = value;
                    }
                }

                OnPropertyChanged("NightSelected");
            }
        }

        public string HomeTempValue
        {
            get { return homeTempValue; }

            set
            {
                homeTempValue = value;
                OnPropertyChanged("HomeTempValue");
            }
        }

        public string AwayTempValue
        {
            get { return awayTempValue; }

            set
            {
                awayTempValue = value;
                OnPropertyChanged("AwayTempValue");
            }
        }

        public string NightTempValue
        {
            get { return nightTempValue; }

            set
            {
                nightTempValue = value;
                OnPropertyChanged("NightTempValue");
            }
        }

        public string OffTempValue
        {
            get { return offTempValue; }

            set
            {
                offTempValue = value;
                OnPropertyChanged("OffTempValue");
            }
        }

        public Color OnColorHomeValue
        {
            get
            {
                return onColorHomeValue;
            }
            set
            {
                onColorHomeValue = value;
                OnPropertyChanged("OnColorHomeValue");
            }
        }

        public Color OnColorAwayValue
        {
            get
            {
                return onColorAwayValue;
            }
            set
            {
                onColorAwayValue = value;
                OnPropertyChanged("OnColorAwayValue");
            }
        }

        public Color OnColorNightValue
        {
            get { return onColorNightValue; }

            set
            {
                onColorNightValue = value;
                OnPropertyChanged("OnColorNightValue");
            }
        }

        public Color OnColorOffValue
        {
            get { return onColorOffValue; }

            set
            {
                onColorOffValue = value;
                OnPropertyChanged("OnColorOffValue");
            }
        }

        public TimeSpan SelectedStartTime
        {
            get
            {
                return selectedStartTime;
            }
            // The strings are reformatted only when the value changes, so changing
            // StartTimeMidnight on its own does not update SelectedStartHour. Hours and minutes
            // always have two digits: 9:05 gives 09 and 05.
            set
            {
                if (selectedStartTime != value)
                {
                    selectedStartTime = value;
                    // An hour of 0 is shown as 24 when StartTimeMidnight is set: 00:30 gives 24
                    // and 30 in that case, and 00 and 30 otherwise.
                    if (String.Equals(selectedStartTime.Hours.ToString("#00"), "00") && StartTimeMidnight)
                    {
                        SelectedStartHour = "24";
                    }
                    else
                    {
                        SelectedStartHour = SelectedStartTime.Hours.ToString("#00");
                    }
                    SelectedStartMinute = SelectedStartTime.Minutes.ToString("#00");
                    OnPropertyChanged("SelectedStartTime");
                }
            }
        }

        private string _selectedStartMinute;

        public string SelectedStartMinute
        {
            get
            {
                return _selectedStartMinute;
            }
            set
            {
                _selectedStartMinute = value;
                OnPropertyChanged("SelectedStartMinute");
            }
        }

        private string _selectedStartHour;

        public string SelectedStartHour
        {
            get
            {
                return _selectedStartHour;
            }
            set
            {
                _selectedStartHour = value;
                OnPropertyChanged("SelectedStartHour");
            }
        }

        /// <summary>
        /// Plain auto-property with no change notification; it is read only when SelectedStartTime
        /// changes.
        /// </summary>
        public bool StartTimeMidnight
        {
            get;
            set;
        }

        public TimeSpan SelectedEndTime
        {
            get
            {
                return selectedEndTime;
            }
            set
            {
                if (selectedEndTime != value)
                {
                    selectedEndTime = value;
                    // A TimeSpan of one whole day also has Hours equal to 0, so with
                    // EndTimeMidnight it shows as 24 and 00 while still comparing later than any
                    // start within the day.
                    if (selectedEndTime.Hours.ToString("#00") == "00" && EndTimeMidnight)
                    {
                        SelectedEndHour = "24";
                    }
                    else
                    {
                        SelectedEndHour = SelectedEndTime.Hours.ToString("#00");
                    }
                    SelectedEndMinute = SelectedEndTime.Minutes.ToString("#00");
                    OnPropertyChanged("SelectedEndTime");
                }
            }
        }

        private string _selectedEndMinute;

        public string SelectedEndMinute
        {
            get
            {
                return _selectedEndMinute;
            }
            set
            {
                _selectedEndMinute = value;
                OnPropertyChanged("SelectedEndMinute");
            }
        }

        private string _selectedEndHour;

        public string SelectedEndHour
        {
            get
            {
                return _selectedEndHour;
            }
            set
            {
                _selectedEndHour = value;
                OnPropertyChanged("SelectedEndHour");
            }
        }

        /// <summary>
        /// Like StartTimeMidnight, this is read only when SelectedEndTime changes to a different
        /// value.
        /// </summary>
        public bool EndTimeMidnight
        {
            get;
            set;
        }

        public string ErrorText
        {
            get { return this.errorText; }

            set
            {
                this.errorText = value;
                this.OnPropertyChanged("ErrorText");
            }
        }

        /// <summary>
        /// Reads the four preset temperatures for the current heating or cooling program and
        /// publishes each as a one-decimal string in the current culture, then picks the matching
        /// color set. Example: a provider value of 21 becomes 21.0 plus the DefaultValues.Celsius
        /// suffix under an English culture, or 21,0 under a culture that uses a decimal comma.
        /// </summary>
        private void LoadTemperatureInformation()
        {
            var isHeating = this.WizardSharedData.TemperatureProgramType == TemperatureProgramType.Heating;

            var provider = this.dataProvider.TemperatureProvider;
            // Home maps to the Day preset and Off to Protection, the same mapping
            // GetSelectedTemperaturePreset uses when the slot is added.
            decimal homeTempValue = provider.GetTemp(TemperaturePresetType.Day, isHeating);
            decimal nightTempValue = provider.GetTemp(TemperaturePresetType.Night, isHeating);
            decimal awayTempValue = provider.GetTemp(TemperaturePresetType.Away, isHeating);
            decimal offTempValue = provider.GetTemp(TemperaturePresetType.Protection, isHeating);

            if (this.isCelsius)
            {
                HomeTempValue = homeTempValue.ToString("f1", NumberFormatInfo.CurrentInfo) + DefaultValues.Celsius;
                AwayTempValue = awayTempValue.ToString("f1", NumberFormatInfo.CurrentInfo) + DefaultValues.Celsius;
                NightTempValue = nightTempValue.ToString("f1", NumberFormatInfo.CurrentInfo) + DefaultValues.Celsius;
                OffTempValue = offTempValue.ToString("f1", NumberFormatInfo.CurrentInfo) + DefaultValues.Celsius;
            }
            else
            {
                // The provider values are treated as Celsius here and converted before formatting.
                HomeTempValue = DataCommon.CelsiusToFahrenheit(homeTempValue).ToString("f1", NumberFormatInfo.CurrentInfo) + DefaultValues.Celsius;
                AwayTempValue = DataCommon.CelsiusToFahrenheit(awayTempValue).ToString("f1", NumberFormatInfo.CurrentInfo) + DefaultValues.Celsius;
                NightTempValue = DataCommon.CelsiusToFahrenheit(nightTempValue).ToString("f1", NumberFormatInfo.CurrentInfo) + DefaultValues.Celsius;
                OffTempValue = DataCommon.CelsiusToFahrenheit(offTempValue).ToString("f1", NumberFormatInfo.CurrentInfo) + DefaultValues.Celsius;
            }

            // The color set depends only on the program type, not on the unit.
            if (isHeating)
            {
                this.OnColorOffValue = ThermoColor.HeatAntigelo;
                this.OnColorHomeValue = ThermoColor.HeatGiorno;
                this.OnColorAwayValue = ThermoColor.HeatFuoriCasa;
                this.OnColorNightValue = ThermoColor.HeatNotte;
            }
            else
            {
                this.OnColorOffValue = ThermoColor.CoolAntigelo;
                this.OnColorHomeValue = ThermoColor.CoolGiorno;
                this.OnColorAwayValue = ThermoColor.CoolFuoriCasa;
                this.OnColorNightValue = ThermoColor.CoolNotte;
            }
        }

        /// <summary>
        /// Checks Off, Away and Night in that order and falls back to Day, which covers the case
        /// where Home is selected.
        /// </summary>
        private TemperaturePresetType GetSelectedTemperaturePreset()
        {
            if (this.OffSelected)
            {
                return TemperaturePresetType.Protection;
            }

            if (this.AwaySelected)
            {
                return TemperaturePresetType.Away;
            }

            if (this.NightSelected)
            {
                return TemperaturePresetType.Night;
            }

            return TemperaturePresetType.Day;
        }

        /// <summary>
        /// Must run before the page is shown, because OnShowEvent calls LoadTemperatureInformation,
        /// which reads this provider.
        /// </summary>
        public void SetDataProvider(TimelineItemsDataProvider provider)
        {
            this.dataProvider = provider;
        }

        /// <summary>
        /// Every failure only sets ErrorText and leaves the page open. A result with no matching
        /// case leaves ErrorText empty. IsOperationRunning is raised at the start and handed to
        /// SetToFalseIsOperationRunning on every path.
        /// </summary>
        private void Confirm()
        {
            this.IsOperationRunning = true;

            this.ErrorText = string.Empty;
            var page = this.Navigator.View<AddTimeSlotViewModel>(this);

            var isHeating = this.WizardSharedData.TemperatureProgramType == TemperatureProgramType.Heating;

            // Equal or reversed times are rejected before the provider is asked: 10:00 to 10:00
            // fails here, while 10:00 to 10:01 passes.
            if (this.selectedStartTime >= this.selectedEndTime)
            {
                this.ErrorText = AppResources.WIZARD_DAILY_ENDTIME_GREATER_THAN_STARTTIME;
            }
            else
            {
                AddIntervalResult result;

                // A daily program adds the slot without a day; otherwise the slot goes to
                // WizardSharedData.CurrentDay.
                if (this.dataProvider.IsDailyProgram)
                {
                    result = this.dataProvider.TryAddDailyIntervals(this.SelectedStartTime, this.SelectedEndTime, this.GetSelectedTemperaturePreset(), isHeating);
                }
                else
                {
                    result = this.dataProvider.TryAddInterval(this.WizardSharedData.CurrentDay, this.SelectedStartTime, this.SelectedEndTime, this.GetSelectedTemperaturePreset(), isHeating);
                }
                switch (result)
                {
                    case AddIntervalResult.Success:
                        {
                            // The edit-day view model comes from the container and is told which
                            // slot to focus, found by the same day, times and preset that were
                            // just added.
                            var timelineItems = Bootstrapper.Instance.Container.Resolve<EditDayViewModel>();
                            timelineItems.SetFocusedSlot(this.dataProvider.GetInterval(this.WizardSharedData.CurrentDay, this.SelectedStartTime, this.SelectedEndTime, this.GetSelectedTemperaturePreset(), isHeating));

                            page.OnFunctionResult(page.lcPagesType, enPageFunctionResult.ViewAddTimeSlot_ConfirmCommand, null);

                            // Stores the provider's intervals, then rebuilds the timeline items
                            // from the provider in View mode.
                            this.dataProvider.Save();
                            TimelineUtils.SetProgramItems(this.dataProvider, Commons.Controls.TimelineViewMode.View);
                        }

                        break;
                    case AddIntervalResult.PresetExists:
                        {
                            this.ErrorText = AppResources.WIZARD_ADD_PRESET_ALREADY_EXISTS;
                        }

                        break;
                    case AddIntervalResult.MaximumTimeslotsReached:
                        this.ErrorText = AppResources.WIZARD_ADD_TIMESLOT_COUNT_ERROR;
                        // Besides showing the message, this case logs an analytics event through
                        // ICustomApp.
                        DependencyService.Get<ICustomApp>().FirebaseLogEvent(enFirebaseEvents.WiAdSt_ReachedTimeslotsError, "", "");
                        break;
                }
            }

            this.SetToFalseIsOperationRunning(this.OperationDelay);
        }

        /// <summary>
        /// Leaves without touching the provider; the page gets the same function result as a
        /// successful confirm.
        /// </summary>
        private void Back()
        {
            this.IsOperationRunning = true;

            var page = this.Navigator.View<AddTimeSlotViewModel>(this);
            page.OnFunctionResult(page.lcPagesType, enPageFunctionResult.ViewAddTimeSlot_ConfirmCommand, null);

            this.SetToFalseIsOperationRunning(this.OperationDelay);
        }

        /// <summary>
        /// The new unit is stored before the reload, so all four strings are reformatted in it.
        /// </summary>
        private void OnConfigurationChanged(GWsInfo gateway, ThermostatConfigurationProvider confProvider, PlantGWsInfo plantInfo)
        {
            if (gateway.ID == _gatewayID)
            {
                isCelsius = confProvider.IsCelsius;
                LoadTemperatureInformation();
            }
        }
    }
}
