/*
 * Drives a screen that edits one day of a temperature timeline program. SetDataProvider must run
 * before the page is shown, because OnShowEvent reads that day's items from the data provider,
 * loads the preset temperature labels and colours, and puts every item into view mode. Tapping an
 * item switches to edit mode, which fills the start and end times and one of four exclusive preset
 * flags from that slot and the slot after it. Confirm writes interval and preset changes back
 * through the provider, saves and reloads, and delete goes through a confirmation dialog. For a
 * daily program, the edited day's items are copied to every WeekDays value, and data-changing
 * commands are gated by IsOperationRunning.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Galsarel.App.Common;
using Galsarel.App.DeviceManager.Thermostat;
using Galsarel.App.LibPages.Commons;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Enums;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Navigation;
using Galsarel.App.LibPages.ViewModel;
using Galsarel.App.LibPages.XmlStoreData;
using Autofac;
using Galsarel.App.Common.CustomApp;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Wizard.ViewModels
{
    public class EditDayViewModel : WizardViewModelBase
    {
        /// <summary>
        /// Starts empty so that no error message is shown until Confirm or ConfirmDelete sets one.
        /// </summary>
        private string errorText = string.Empty;
        private string homeTempValue;
        private string offTempValue;
        private string awayTempValue;
        private string nightTempValue;
        private Color onColorOffValue;
        private Color onColorHomeValue;
        private Color onColorAwayValue;
        private Color onColorNightValue;
        private bool isConfirmVisible;
        private bool isStartTimePickerVisible;
        private bool isEndTimePickerVisible;
        private bool isDeleteDialogVisible;
        private bool isAddSlotVisible;
        /// <summary>
        /// Four preset flags whose setters keep at most one of them true. ResetSetPoints is the
        /// only place that clears all four at once.
        /// </summary>
        private bool offSelected;
        private bool homeSelected;
        private bool awaySelected;
        private bool nightSelected;
        private bool setPointsEnabled;
        private bool isCelsius;
        /// <summary>
        /// Can carry a Days part (for example 1.00:00) when the next slot starts on a later date,
        /// and Confirm compares it including that part.
        /// </summary>
        private TimeSpan selectedEndTime;
        private TimeSpan selectedStartTime;
        /// <summary>
        /// Switches SelectItem between entering edit mode (View) and moving focus or deleting
        /// (Edit).
        /// </summary>
        private TimelineViewMode timelineViewMode;
        private WeekDays currentDay;
        private TimelineItem currentSlot;
        /// <summary>
        /// Provides the items, temperatures and persistence for the whole screen. It is assigned
        /// only through SetDataProvider and used unguarded by OnShowEvent.
        /// </summary>
        private TimelineItemsDataProvider dataProvider;
        private ObservableCollection<TimelineItem> programDayItems;
        /// <summary>
        /// These hold two-digit hour and minute strings for the pickers, derived in the
        /// SelectedStartTime and SelectedEndTime setters.
        /// </summary>
        private string _selectedStartMinute;
        private string _selectedStartHour;
        private string _selectedEndMinute;
        private string _selectedEndHour;

        /// <summary>
        /// Confirm, AddTimeSlot and ConfirmDelete get a canExecute delegate that reports false
        /// while IsOperationRunning is true. The other commands have no such guard.
        /// </summary>
        public EditDayViewModel(INavigator navigator)
        {
            Navigator = navigator;
            CancelSaveCommand = new Command(CancelSave);
            ConfirmCommand = new Command(Confirm, () => !IsOperationRunning);
            AddTimeSlotCommand = new Command<object>(AddTimeSlot, obj => !IsOperationRunning);
            DeleteSlotCommand = new Command<object>(DeleteSlot);
            CancelDeleteCommand = new Command(CancelDelete);
            ConfirmDeleteCommand = new Command(ConfirmDelete, () => !IsOperationRunning);
            DayChangedCommand = new Command<object>(DayChanged);
            SelectItemCommand = new Command<object>(SelectItem);
        }

        /// <summary>
        /// The order matters: isCelsius must be read before LoadTemperatureInformation formats the
        /// labels, and ProgramDayItems must be loaded before SetViewMode loops over it.
        /// </summary>
        protected override void OnShowEvent()
        {
            ErrorText = string.Empty;
            var tProvider = new ThermostatConfigurationProvider(cAppDataLogin.Instance.User,
                                                            cAppData.Instance.PlantID,
                                                            cAppData.Instance.GatewayID);
            // Stored in the field without a change notification. It only affects labels built
            // later by LoadTemperatureInformation.
            this.isCelsius = tProvider.IsCelsius;
            base.OnShowEvent();
            // Loads using CurrentDay, whereas Confirm and ConfirmDelete reload using
            // WizardSharedData.CurrentDay.
            this.ProgramDayItems = this.dataProvider.ItemsForDay(this.CurrentDay);
            if (this.dataProvider.IsDailyProgram)
            {
                this.Title = AppResources.WIZARD_PROGRAM_EDIT_DAILY;
            }
            else
            {
                this.SetTitle(this.CurrentDay);
            }
            LoadTemperatureInformation();
            this.SetViewMode();
        }

        /// <summary>
        /// Drops any pending edit or delete state so that it does not carry over to the next
        /// showing. The next OnShowEvent hides both pickers again through SetViewMode and
        /// ResetView.
        /// </summary>
        protected override void OnDissapearing()
        {
            this.SelectedTimeSlot = null;
            this.IsConfirmVisible = false;
            this.IsDeleteDialogVisible = false;
            this.SetPointsEnabled = false;
            this.IsAddSlotVisible = false;
            this.SetPickersVisibility(true, true);
            base.OnDissapearing();
        }

        /// <summary>
        /// Assigns through the private CurrentDay setter, which also mirrors the day into
        /// WizardSharedData when it differs from the current value.
        /// </summary>
        internal void SetDataProvider(TimelineItemsDataProvider dataProviderParam, WeekDays day) => (this.dataProvider, this.CurrentDay) = (dataProviderParam, day);

        internal void SetFocusedSlot(TimelineItem slot) => CurrentSlot = slot;

        public ICommand SelectItemCommand { get; set; }

        public ICommand ConfirmCommand { get; set; }

        public ICommand CancelSaveCommand { get; set; }

        public ICommand AddTimeSlotCommand { get; set; }

        public ICommand DeleteSlotCommand { get; set; }

        public ICommand CancelDeleteCommand { get; set; }

        public ICommand ConfirmDeleteCommand { get; set; }

        public ICommand DayChangedCommand { get; set; }

        /// <summary>
        /// Plain auto-property with no change notification. It holds the slot being edited or
        /// pending deletion and is cleared by ResetView.
        /// </summary>
        public TimelineItem SelectedTimeSlot { get; set; }

        public string ErrorText
        {
            get => this.errorText;

            set
            {
                this.errorText = value;
                this.OnPropertyChanged("ErrorText");
            }
        }

        public TimelineViewMode TimelineViewMode
        {
            get => this.timelineViewMode;

            set
            {
                this.timelineViewMode = value;
                this.OnPropertyChanged("TimelineViewMode");
            }
        }

        public ObservableCollection<TimelineItem> ProgramDayItems
        {
            get => this.programDayItems;

            set
            {
                this.programDayItems = value;
                this.OnPropertyChanged("ProgramDayItems");
            }
        }

        /// <summary>
        /// Raises a notification and updates WizardSharedData only on an actual change. DayChanged
        /// writes WizardSharedData.CurrentDay directly without going through this property.
        /// </summary>
        public WeekDays CurrentDay
        {
            get => this.currentDay;

            private set
            {
                if (this.currentDay != value)
                {
                    this.currentDay = value;
                    this.WizardSharedData.CurrentDay = value;
                    this.OnPropertyChanged("CurrentDay");
                }
            }
        }

        public TimelineItem CurrentSlot
        {
            get => this.currentSlot;

            set
            {
                this.currentSlot = value;
                this.OnPropertyChanged("CurrentSlot");
            }
        }

        public bool IsConfirmVisible
        {
            get => this.isConfirmVisible;

            set
            {
                this.isConfirmVisible = value;
                this.OnPropertyChanged("IsConfirmVisible");
            }
        }

        public bool SetPointsEnabled
        {
            get => this.setPointsEnabled;

            set
            {
                this.setPointsEnabled = value;
                this.OnPropertyChanged("SetPointsEnabled");
            }
        }

        public bool IsDeleteDialogVisible
        {
            get => this.isDeleteDialogVisible;

            set
            {
                this.isDeleteDialogVisible = value;
                this.OnPropertyChanged("IsDeleteDialogVisible");
            }
        }

        public bool IsAddSlotVisible
        {
            get => this.isAddSlotVisible;

            set
            {
                this.isAddSlotVisible = value;
                this.OnPropertyChanged("IsAddSlotVisible");
            }
        }

        public bool IsStartTimePickerVisible
        {
            get => this.isStartTimePickerVisible;

            set
            {
                this.isStartTimePickerVisible = value;
                this.OnPropertyChanged("IsStartTimePickerVisible");
            }
        }

        public bool IsEndTimePickerVisible
        {
            get => this.isEndTimePickerVisible;

            set
            {
                this.isEndTimePickerVisible = value;
                this.OnPropertyChanged("IsEndTimePickerVisible");
            }
        }

        /// <summary>
        /// Behaves like a radio button. Setting it true stores the value first and then clears the
        /// other three. Setting it false only takes effect if another flag is already true.
        /// Example: with Home true, setting Off true stores off, then the HomeSelected=false check
        /// sees Off true and clears home. If off were stored after the clearing, Home would refuse
        /// to clear. The notification is raised even when nothing changed.
        /// </summary>
        public bool OffSelected
        {
            get => this.offSelected;

            set
            {
                if (value)
                {
                    this.offSelected = value;
                    this.HomeSelected = false;
                    this.AwaySelected = false;
                    this.NightSelected = false;
                }
                else
                {
                    if (this.HomeSelected || this.AwaySelected || this.NightSelected)
                    {
                        this.offSelected = value;
                    }
                }

                this.OnPropertyChanged("OffSelected");
            }
        }

        /// <summary>
        /// Same exclusive rule as OffSelected, with the Home flag stored before the others are
        /// cleared.
        /// </summary>
        public bool HomeSelected
        {
            get => this.homeSelected;

            set
            {
                if (value)
                {
                    this.homeSelected = value;
                    this.OffSelected = false;
                    this.AwaySelected = false;
                    this.NightSelected = false;
                }
                else
                {
                    if (this.OffSelected || this.AwaySelected || this.NightSelected)
                    {
                        this.homeSelected = value;
                    }
                }

                this.OnPropertyChanged("HomeSelected");
            }
        }

        /// <summary>
        /// Same exclusive rule as OffSelected, applied to the Away flag.
        /// </summary>
        public bool AwaySelected
        {
            get => this.awaySelected;

            set
            {
                if (value)
                {
                    this.awaySelected = value;
                    this.HomeSelected = false;
                    this.OffSelected = false;
                    this.NightSelected = false;
                }
                else
                {
                    if (this.OffSelected || this.HomeSelected || this.NightSelected)
                    {
                        this.awaySelected = value;
                    }
                }

                this.OnPropertyChanged("AwaySelected");
            }
        }

        /// <summary>
        /// Same exclusive rule as OffSelected, applied to the Night flag.
        /// </summary>
        public bool NightSelected
        {
            get => this.nightSelected;

            set
            {
                if (value)
                {
                    this.nightSelected = value;
                    this.HomeSelected = false;
                    this.AwaySelected = false;
                    this.OffSelected = false;
                }
                else
                {
                    if (this.HomeSelected || this.AwaySelected || this.OffSelected)
                    {
                        this.nightSelected = value;
                    }
                }

                this.OnPropertyChanged("NightSelected");
            }
        }

        /// <summary>
        /// The hour and minute strings are refreshed only when the value changes. "#00" pads to two
        /// digits, so 7:05 gives "07" and "05". Hours ignores any Days part, so an hour of zero
        /// shows as "24" only when StartTimeMidnight is already true at assignment time.
        /// </summary>
        public TimeSpan SelectedStartTime
        {
            get => this.selectedStartTime;

            set
            {
                if (this.selectedStartTime != value)
                {
                    this.selectedStartTime = value;
                    if (selectedStartTime.Hours.ToString("#00") == "00" && StartTimeMidnight == true)
                    {
                        SelectedStartHour = "24";
                    }
                    else
                    {
                        SelectedStartHour = SelectedStartTime.Hours.ToString("#00");
                    }
                    SelectedStartMinute = SelectedStartTime.Minutes.ToString("#00");
                    this.OnPropertyChanged("SelectedStartTime");
                }
            }
        }

        public string SelectedStartMinute
        {
            get => _selectedStartMinute;

            set
            {
                _selectedStartMinute = value;
                this.OnPropertyChanged("SelectedStartMinute");
            }
        }

        public string SelectedStartHour
        {
            get => _selectedStartHour;

            set
            {
                _selectedStartHour = value;
                this.OnPropertyChanged("SelectedStartHour");
            }
        }

        /// <summary>
        /// Read only inside the SelectedStartTime setter, so it must be set before the time is
        /// assigned to have any effect.
        /// </summary>
        public bool StartTimeMidnight { get; set; }

        /// <summary>
        /// Example: a next slot at midnight on the following day yields 1.00:00. Hours is 0 there,
        /// so the displayed hour is "00", or "24" when EndTimeMidnight is true. Setting the same
        /// value again does not refresh the strings.
        /// </summary>
        public TimeSpan SelectedEndTime
        {
            get => this.selectedEndTime;

            set
            {
                if (this.selectedEndTime != value)
                {
                    this.selectedEndTime = value;
                    if (selectedEndTime.Hours.ToString("#00") == "00" && EndTimeMidnight == true)
                    {
                        SelectedEndHour = "24";
                    }
                    else
                    {
                        SelectedEndHour = SelectedEndTime.Hours.ToString("#00");
                    }
                    SelectedEndMinute = SelectedEndTime.Minutes.ToString("#00");
                    this.OnPropertyChanged("SelectedEndTime");
                }
            }
        }

        public string SelectedEndMinute
        {
            get => _selectedEndMinute;

            set
            {
                _selectedEndMinute = value;
                this.OnPropertyChanged("SelectedEndMinute");
            }
        }

        public string SelectedEndHour
        {
            get => _selectedEndHour;

            set
            {
                _selectedEndHour = value;
                this.OnPropertyChanged("SelectedEndHour");
            }
        }

        /// <summary>
        /// Read only inside the SelectedEndTime setter, so it must be set before that time is
        /// assigned.
        /// </summary>
        public bool EndTimeMidnight { get; set; }

        /// <summary>
        /// These are display strings with one decimal place and a unit suffix, rebuilt on each show
        /// by LoadTemperatureInformation.
        /// </summary>
        public string HomeTempValue
        {
            get => homeTempValue;
            set
            {
                homeTempValue = value;
                this.OnPropertyChanged("HomeTempValue");
            }
        }

        public string AwayTempValue
        {
            get => awayTempValue;
            set
            {
                awayTempValue = value;
                this.OnPropertyChanged("AwayTempValue");
            }
        }

        public string NightTempValue
        {
            get => nightTempValue;
            set
            {
                nightTempValue = value;
                this.OnPropertyChanged("NightTempValue");
            }
        }

        public string OffTempValue
        {
            get => offTempValue;
            set
            {
                offTempValue = value;
                this.OnPropertyChanged("OffTempValue");
            }
        }

        public Color OnColorHomeValue
        {
            get => onColorHomeValue;
            set
            {
                onColorHomeValue = value;
                this.OnPropertyChanged("OnColorHomeValue");
            }
        }

        public Color OnColorAwayValue
        {
            get => onColorAwayValue;
            set
            {
                onColorAwayValue = value;
                this.OnPropertyChanged("OnColorAwayValue");
            }
        }

        public Color OnColorNightValue
        {
            get => onColorNightValue;
            set
            {
                onColorNightValue = value;
                this.OnPropertyChanged("OnColorNightValue");
            }
        }

        public Color OnColorOffValue
        {
            get => onColorOffValue;
            set
            {
                onColorOffValue = value;
                this.OnPropertyChanged("OnColorOffValue");
            }
        }

        /// <summary>
        /// Maps the preset types to the four labels: Day to Home, Night to Night, Away to Away and
        /// Protection to Off. It reads heating or cooling from WizardSharedData, so the same preset
        /// can give a different temperature and colour.
        /// </summary>
        private void LoadTemperatureInformation()
        {
            var isHeating = this.WizardSharedData.TemperatureProgramType == TemperatureProgramType.Heating;

            var presetProvider = this.dataProvider.TemperatureProvider;
            var homeTemp = presetProvider.GetTemp(TemperaturePresetType.Day, isHeating);
            var nightTemp = presetProvider.GetTemp(TemperaturePresetType.Night, isHeating);
            var awayTemp = presetProvider.GetTemp(TemperaturePresetType.Away, isHeating);
            var offTemp = presetProvider.GetTemp(TemperaturePresetType.Protection, isHeating);
            // "f1" formats with one decimal in the current culture, so 20.5 becomes "20.5" or
            // "20,5" depending on the locale.
            if (isCelsius)
            {
                HomeTempValue = homeTemp.ToString("f1", CultureInfo.CurrentCulture.NumberFormat) + DefaultValues.Celsius;
                AwayTempValue = awayTemp.ToString("f1", CultureInfo.CurrentCulture.NumberFormat) + DefaultValues.Celsius;
                NightTempValue = nightTemp.ToString("f1", CultureInfo.CurrentCulture.NumberFormat) + DefaultValues.Celsius;
                OffTempValue = offTemp.ToString("f1", CultureInfo.CurrentCulture.NumberFormat) + DefaultValues.Celsius;
            }
            else
            {
                // Converts each preset value with DataCommon.CelsiusToFahrenheit before formatting
                // it.
                HomeTempValue = DataCommon.CelsiusToFahrenheit(homeTemp).ToString("f1", CultureInfo.CurrentCulture.NumberFormat) + DefaultValues.Celsius;
                AwayTempValue = DataCommon.CelsiusToFahrenheit(awayTemp).ToString("f1", CultureInfo.CurrentCulture.NumberFormat) + DefaultValues.Celsius;
                NightTempValue = DataCommon.CelsiusToFahrenheit(nightTemp).ToString("f1", CultureInfo.CurrentCulture.NumberFormat) + DefaultValues.Celsius;
                OffTempValue = DataCommon.CelsiusToFahrenheit(offTemp).ToString("f1", CultureInfo.CurrentCulture.NumberFormat) + DefaultValues.Celsius;
            }

            // Picks the colour set for the swatches beside each preset from the heating or the
            // cooling palette.
            if (isHeating)
            {
                OnColorOffValue = ThermoColor.HeatAntigelo;
                OnColorHomeValue = ThermoColor.HeatGiorno;
                OnColorAwayValue = ThermoColor.HeatFuoriCasa;
                OnColorNightValue = ThermoColor.HeatNotte;
            }
            else
            {
                OnColorOffValue = ThermoColor.CoolAntigelo;
                OnColorHomeValue = ThermoColor.CoolGiorno;
                OnColorAwayValue = ThermoColor.CoolFuoriCasa;
                OnColorNightValue = ThermoColor.CoolNotte;
            }
        }

        /// <summary>
        /// Checks the flags in the order Off, Home, Night, Away and returns Protection when none is
        /// set. Because the setters keep at most one flag true, the order only matters if the
        /// fields are written directly.
        /// </summary>
        public TemperaturePresetType GetTemperaturePreset()
        {
            if (this.OffSelected)
            {
                return TemperaturePresetType.Protection;
            }

            if (this.HomeSelected)
            {
                return TemperaturePresetType.Day;
            }

            if (this.NightSelected)
            {
                return TemperaturePresetType.Night;
            }

            if (this.AwaySelected)
            {
                return TemperaturePresetType.Away;
            }

            return TemperaturePresetType.Protection;
        }

        #region private

        /// <summary>
        /// A non-TimelineItem argument becomes null through the "as" cast. In View mode, the tapped
        /// item is put into edit. In Edit mode, tapping the edited slot again opens the delete
        /// dialog and tapping another item moves the edit focus. A null argument only switches the
        /// mode back to View and leaves the rest of the edit state as it is.
        /// </summary>
        private void SelectItem(object selected)
        {
            var p = selected as TimelineItem;

            switch (TimelineViewMode)
            {
                case TimelineViewMode.View:
                    TimelineViewMode = TimelineViewMode.Edit;
                    p.TimelineViewMode = TimelineViewMode.Edit;
                    this.SelectedTimeSlot = p;
                    SetEditMode(p);
                    break;
                case TimelineViewMode.Edit:
                    if (p == SelectedTimeSlot)
                    {
                        if (this.DeleteSlotCommand != null)
                        {
                            this.DeleteSlotCommand.Execute(p);
                        }
                    }
                    else
                    {
                        if (p != null && SelectedTimeSlot != p)
                        {
                            p.TimelineViewMode = TimelineViewMode.Edit;
                            // The previously edited slot returns to view before focus moves, so
                            // only one item is ever in Edit mode.
                            this.SelectedTimeSlot.TimelineViewMode = TimelineViewMode.View;
                            this.SelectedTimeSlot = p;
                            SetEditMode(p);
                        }
                        else
                        {
                            TimelineViewMode = TimelineViewMode.View;
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Only the slots directly before and after the selected one stay enabled, because changing
        /// the selected interval moves their shared boundaries. Every other item is disabled, and
        /// every item is re-rendered for edit mode through TimelineUtils.SetProgramItem.
        /// </summary>
        private void SetEditMode(TimelineItem selected)
        {
            this.ErrorText = "";
            this.IsDeleteDialogVisible = false;
            this.ShowPickers(selected);
            this.IsConfirmVisible = true;
            this.SetPointsEnabled = true;
            this.IsAddSlotVisible = false;
            this.SelectedTimeSlot = selected;
            this.SelectedTimeSlot.LabelTimeSlot = "";
            int indexOfSelected = this.ProgramDayItems.IndexOf(selected);

            for (int i = 0; i < this.ProgramDayItems.Count(); i++)
            {
                TimelineUtils.SetProgramItem(this.dataProvider, TimelineViewMode.Edit, this.ProgramDayItems[i]);
                if (i != indexOfSelected)
                {
                    if (i == indexOfSelected - 1 || i == indexOfSelected + 1)
                    {
                        this.ProgramDayItems[i].IsEnabled = true;
                        // The previous neighbour shows the selected slot's start time aligned at
                        // its end. The label is cleared when that start is at most 90 minutes
                        // after midnight. Example: a selected slot starting at 01:00 gives 60
                        // minutes, so the label is cleared.
                        if ((i == indexOfSelected - 1) && (i + 1 < ProgramDayItems.Count))
                        {
                            this.ProgramDayItems[i].LabelTimeSlot = this.ProgramDayItems[i + 1].GetLabelTime();
                            this.ProgramDayItems[i].LabelAlignment = LayoutOptions.End;

                            var nextTimeSpan2 = this.ProgramDayItems[i + 1].Date - this.ProgramDayItems[i + 1].Date.Date;
                            if (nextTimeSpan2.TotalMinutes <= 90)
                            {
                                this.ProgramDayItems[i].LabelTimeSlot = "";
                            }
                        }
                        // The next neighbour shows its own start time aligned at its start. The
                        // label is cleared when it starts at most 90 minutes before the next
                        // midnight. Example: a start of 23:00 leaves 60 minutes, so the label is
                        // cleared.
                        if (i == indexOfSelected + 1)
                        {
                            this.ProgramDayItems[i].LabelTimeSlot = this.ProgramDayItems[i].GetLabelTime();
                            this.ProgramDayItems[i].LabelAlignment = LayoutOptions.Start;
                            var timeSpanCurrent = this.ProgramDayItems[i].Date.Date.AddDays(1) - this.ProgramDayItems[i].Date;

                            if (timeSpanCurrent.TotalMinutes <= 90)
                            {
                                this.ProgramDayItems[i].LabelTimeSlot = "";
                            }
                        }
                    }
                    else
                    {
                        this.ProgramDayItems[i].IsEnabled = false;
                    }
                }
                else
                {
                    this.ProgramDayItems[i].LabelAlignment = LayoutOptions.Center;
                }
            }

            // The start time is the slot's clock time. The end time is the next item's clock time
            // plus the whole days between the two dates, so a next item on the following day at
            // 00:00 gives 1.00:00. For the last item, SelectedEndTime keeps whatever value it had
            // before.
            this.SelectedStartTime = new TimeSpan(this.SelectedTimeSlot.Date.Hour, this.SelectedTimeSlot.Date.Minute, this.SelectedTimeSlot.Date.Second);
            if ((indexOfSelected + 1) < this.ProgramDayItems.Count)
            {
                var endTime = this.ProgramDayItems[indexOfSelected + 1].Date;
                var addDays = (endTime.Date - this.SelectedTimeSlot.Date.Date).Days;
                this.SelectedEndTime = new TimeSpan(addDays, endTime.Hour, endTime.Minute, endTime.Second);
            }

            // Setting one flag true clears the others through the exclusive setters. A preset
            // outside these four leaves the flags as they were.
            switch (this.SelectedTimeSlot.TemperaturePreset)
            {
                case TemperaturePresetType.Protection:     this.OffSelected = true;   break;
                case TemperaturePresetType.Day:            this.HomeSelected = true;  break;
                case TemperaturePresetType.Night:          this.NightSelected = true; break;
                case TemperaturePresetType.Away:           this.AwaySelected = true;  break;
            }
        }

        /// <summary>
        /// Decides which time pickers to show by comparing the TimeSpan of the selected item with
        /// that of the next item. A zero on the selected item alone shows only the end picker. A
        /// zero on the next item alone shows only the start picker. Zero on both hides both
        /// pickers. All other cases, including the last item and a null next item, show both.
        /// </summary>
        private void ShowPickers(TimelineItem selected)
        {
            if (this.ProgramDayItems == null || selected == null)
            {
                return;
            }

            var indexOfSelected = this.ProgramDayItems.IndexOf(selected);

            if (indexOfSelected + 1 < this.ProgramDayItems.Count)
            {
                var otherSelected = this.ProgramDayItems[indexOfSelected + 1];
                if (otherSelected != null)
                {
                    if (selected.TimeSpan.TotalMinutes == 0)
                    {
                        if (otherSelected.TimeSpan.TotalMinutes > 0)
                        {
                            this.SetPickersVisibility(false, true);
                            return;
                        }
                    }

                    if (otherSelected.TimeSpan.TotalMinutes == 0)
                    {
                        if (selected.TimeSpan.TotalMinutes > 0)
                        {
                            this.SetPickersVisibility(true, false);
                            return;
                        }
                    }

                    if (otherSelected.TimeSpan.TotalMinutes == 0)
                    {
                        if (selected.TimeSpan.TotalMinutes == 0)
                        {
                            this.SetPickersVisibility(false, false);
                            return;
                        }
                    }

                    this.SetPickersVisibility(true, true);
                }
                else
                {
                    this.SetPickersVisibility(true, true);
                }
            }
            else
            {
                this.SetPickersVisibility(true, true);
            }
        }

        private void SetPickersVisibility(bool start, bool end)
        {
            this.IsStartTimePickerVisible = start;
            this.IsEndTimePickerVisible = end;
        }

        /// <summary>
        /// Compares the full TimeSpans including days, so a start of 22:00 with an end of 1.00:00
        /// passes, while 10:00 to 09:30 sets the error text and stays in edit mode. On success the
        /// edit UI is closed first, then the interval is written, then the preset, and finally the
        /// day is reloaded and re-rendered in view mode.
        /// </summary>
        private void Confirm()
        {
            IsOperationRunning = true;
            var changed = false;

            ErrorText = string.Empty;
            if (selectedStartTime >= selectedEndTime)
            {
                ErrorText = AppResources.WIZARD_DAILY_ENDTIME_GREATER_THAN_STARTTIME;
            }
            else
            {
                this.SetPickersVisibility(false, false);
                this.IsConfirmVisible = false;
                this.SetPointsEnabled = false;
                this.TimelineViewMode = TimelineViewMode.View;
                if (this.SelectedTimeSlot != null)
                {
                    // Replaces the selected slot with the provider's own item at the same time
                    // when one exists, so that the IndexOf below and the writes that follow use
                    // the provider's instance.
                    if (this.dataProvider.GetItemOnTime(this.SelectedTimeSlot.Date) != null)
                    {
                        this.SelectedTimeSlot = this.dataProvider.GetItemOnTime(this.SelectedTimeSlot.Date);
                    }

                    var indexOfSelected = this.ProgramDayItems.IndexOf(this.SelectedTimeSlot);

                    // Keeps the slot's calendar date and takes only the clock from the picker. Any
                    // Days part of SelectedStartTime is ignored.
                    var tmpStartTime = new DateTime(this.SelectedTimeSlot.Date.Year, this.SelectedTimeSlot.Date.Month, this.SelectedTimeSlot.Date.Day, this.SelectedStartTime.Hours, this.SelectedStartTime.Minutes, this.SelectedStartTime.Seconds);
                    
                    // Modifica dell'ora di inizio
                    if ((indexOfSelected + 1) < this.ProgramDayItems.Count)
                    {
                        // The interval can only change when a next item exists, because that
                        // item's start is the end bound. The initial DateTime.Now is always
                        // overwritten, with the end placed on the following date when
                        // SelectedEndTime has a Days part.
                        DateTime tmpEndTime = DateTime.Now;
                        if (this.SelectedEndTime.Days > 0)
                        {
                            var tmp = this.SelectedTimeSlot.Date.AddDays(1);
                            tmpEndTime = new DateTime(tmp.Date.Year, tmp.Date.Month, tmp.Date.Day, this.SelectedEndTime.Hours, this.SelectedEndTime.Minutes, this.SelectedEndTime.Seconds);
                        }
                        else
                        {
                            tmpEndTime = new DateTime(this.SelectedTimeSlot.Date.Year, this.SelectedTimeSlot.Date.Month, this.SelectedTimeSlot.Date.Day, this.SelectedEndTime.Hours, this.SelectedEndTime.Minutes, this.SelectedEndTime.Seconds);
                        }

                        // ChangeInterval is called only when the start or the end actually moved.
                        // It receives the start with seconds dropped and the raw SelectedEndTime
                        // including days, and the slot is then re-fetched at its new start time.
                        if (tmpStartTime.CompareTo(this.SelectedTimeSlot.Date) != 0 || tmpEndTime.CompareTo(this.ProgramDayItems[indexOfSelected + 1].Date) != 0)
                        {
                            this.dataProvider.ChangeInterval(
                                this.SelectedTimeSlot.Date,
                                this.SelectedTimeSlot.Day,
                                new TimeSpan(tmpStartTime.Hour, tmpStartTime.Minute, 0),
                                this.SelectedEndTime,
                                this.GetTemperaturePreset(),
                                this.WizardSharedData.IsHeating);
                            this.SelectedTimeSlot = this.dataProvider.GetItemOnTime(tmpStartTime);
                            changed = true;
                        }
                        // Logs the edit event with the item count minus one whenever a next item
                        // exists, whether or not the interval changed.
                        DependencyService.Get<ICustomApp>().FirebaseLogEvent(Common.enFirebaseEvents.Program_WQ_Edit, (this.ProgramDayItems.Count-1).ToString(), "");
                    }

                    // Modifica del preset
                    if (PresetsSelected())
                    {
                        // Runs whenever any flag is set, so changed becomes true even if the same
                        // preset is chosen again. Temperature and background are written directly
                        // onto the slot from the provider for the current heating or cooling type.
                        var presetProvider = this.dataProvider.TemperatureProvider;
                        var nextPreset = this.GetTemperaturePreset();
                        this.SelectedTimeSlot.TemperaturePreset = nextPreset;

                        var isHeating = this.WizardSharedData.TemperatureProgramType == TemperatureProgramType.Heating;
                        this.SelectedTimeSlot.Temperature = presetProvider.GetTemp(nextPreset, isHeating);
                        this.SelectedTimeSlot.Background = presetProvider.GetTemperatureColor(nextPreset, isHeating);

                        changed = true;
                    }

                    if (changed)
                    {
                        // Duplicates are removed before saving, and both steps run only when
                        // something was modified.
                        this.dataProvider.RemoveDuplicates();
                        this.dataProvider.Save();
                    }

                    this.ProgramDayItems = this.dataProvider.ItemsForDay(this.WizardSharedData.CurrentDay);

                    if (this.dataProvider.IsDailyProgram)
                    {
                        // Takes a snapshot of the edited day and writes it to every WeekDays
                        // value, then saves a second time so the copies are persisted.
                        var items2Replicate = this.ProgramDayItems.ToList();
                        foreach (var day in Enum.GetValues(typeof(WeekDays)).Cast<WeekDays>())
                        {
                            this.dataProvider.ReplaceItemsForDay(day, items2Replicate);
                        }

                        this.dataProvider.Save();
                    }

                    // TimelineViewMode was already set to View above, so this loop brings the
                    // reloaded items out of edit rendering and clears their labels.
                    for (int i = 0; i < this.ProgramDayItems.Count(); i++)
                    {
                        TimelineUtils.SetProgramItem(this.dataProvider, this.TimelineViewMode, this.ProgramDayItems[i]);
                        this.ProgramDayItems[i].LabelTimeSlot = string.Empty;
                        this.ProgramDayItems[i].TimelineViewMode = this.TimelineViewMode;
                    }

                    ResetView();
                }
            }
            // Releases the operation lock on both the error path and the success path.
            SetToFalseIsOperationRunning(OperationDelay);
        }

        private bool PresetsSelected()
        {
            return this.OffSelected || this.AwaySelected || this.HomeSelected || this.NightSelected;
        }

        /// <summary>
        /// Reached through DeleteSlotCommand when the edited slot is tapped again. It hides the
        /// pickers and the confirm action, shows the delete dialog and records the target slot. The
        /// time fields and preset flags are left intact so that CancelDelete can resume editing.
        /// </summary>
        private void DeleteSlot(object item)
        {
            this.ErrorText = string.Empty;
            this.SetPickersVisibility(false, false);
            this.IsDeleteDialogVisible = false;
            this.IsConfirmVisible = false;
            this.IsDeleteDialogVisible = true;
            this.IsAddSlotVisible = false;
            this.SelectedTimeSlot = item as TimelineItem;
        }

        /// <summary>
        /// Leaves edit mode without calling the data provider. SetViewMode re-renders the items and
        /// clears the edit state.
        /// </summary>
        private void CancelSave()
        {
            this.ErrorText = string.Empty;
            this.SetViewMode();
        }

        /// <summary>
        /// Returns to the edit UI of the same slot, recomputing picker visibility from that slot
        /// and its neighbour.
        /// </summary>
        private void CancelDelete()
        {
            IsOperationRunning = true;
            this.ErrorText = string.Empty;
            this.IsConfirmVisible = true;
            this.IsDeleteDialogVisible = false;
            this.ShowPickers(this.SelectedTimeSlot);
            this.IsAddSlotVisible = false;
            SetToFalseIsOperationRunning(OperationDelay);
        }

        /// <summary>
        /// Clears edit and delete state and shows the add-slot action. This is the state both
        /// Confirm and SetViewMode finish in.
        /// </summary>
        private void ResetView()
        {
            this.SelectedTimeSlot = null;
            this.IsConfirmVisible = false;
            this.IsDeleteDialogVisible = false;
            this.SetPointsEnabled = false;
            this.IsAddSlotVisible = true;
            this.SetPickersVisibility(false, false);
            this.ResetSetPoints();
        }

        /// <summary>
        /// Writes the fields directly because the setters refuse to clear the last remaining true
        /// flag. A notification is raised for each flag so that bindings update.
        /// </summary>
        private void ResetSetPoints()
        {
            this.nightSelected = false;
            this.OnPropertyChanged("NightSelected");
            this.homeSelected = false;
            this.OnPropertyChanged("HomeSelected");
            this.offSelected = false;
            this.OnPropertyChanged("OffSelected");
            this.awaySelected = false;
            this.OnPropertyChanged("AwaySelected");
        }

        /// <summary>
        /// Zeroes both time fields, re-fetches the slot from the provider by date, and deletes it.
        /// DeleteTimeslot returning false shows the last-timeslot error. That text is assigned
        /// after SetViewMode so it stays visible.
        /// </summary>
        private void ConfirmDelete()
        {
            IsOperationRunning = true;
            if (this.SelectedTimeSlot != null)
            {
                this.SelectedEndTime = TimeSpan.Zero;
                this.SelectedStartTime = TimeSpan.Zero;

                this.ErrorText = string.Empty;
                if (this.dataProvider.GetItemOnTime(this.SelectedTimeSlot.Date) != null)
                {
                    this.SelectedTimeSlot = this.dataProvider.GetItemOnTime(this.SelectedTimeSlot.Date);
                }

                var res = this.dataProvider.DeleteTimeslot(this.SelectedTimeSlot);

                this.ProgramDayItems = this.dataProvider.ItemsForDay(this.WizardSharedData.CurrentDay);

                // Copies the day's remaining items to every WeekDays value for a daily program.
                if (this.dataProvider.IsDailyProgram)
                {
                    foreach (var day in Enum.GetValues(typeof(WeekDays)).Cast<WeekDays>())
                    {
                        this.dataProvider.ReplaceItemsForDay(day, this.ProgramDayItems.ToList());
                    }
                }
                this.SetViewMode();
                this.ErrorText = !res ? AppResources.WIZARD_DELETE_LAST_TIMESLOT_ERROR : string.Empty;
            }
            SetToFalseIsOperationRunning(OperationDelay);
        }

        /// <summary>
        /// Iterates ProgramDayItems, so that collection must already be loaded. The final
        /// notification makes bindings refresh after the items were modified in place rather than
        /// replaced.
        /// </summary>
        private void SetViewMode()
        {
            this.TimelineViewMode = TimelineViewMode.View;
            for (int i = 0; i < this.ProgramDayItems.Count(); i++)
            {
                TimelineUtils.SetProgramItem(this.dataProvider, this.TimelineViewMode, this.ProgramDayItems[i]);
                this.ProgramDayItems[i].LabelTimeSlot = "";
                this.ProgramDayItems[i].TimelineViewMode = this.TimelineViewMode;
            }
            DependencyService.Get<ICustomApp>().FirebaseLogEvent(Common.enFirebaseEvents.Program_WQ_Edit, (this.ProgramDayItems.Count-1).ToString(), "");
            ResetView();
            this.OnPropertyChanged("ProgramDayItems");
        }

        /// <summary>
        /// Unboxes the parameter as WeekDays, which throws for a null or a differently typed value.
        /// It updates only the shared day and the title, leaving CurrentDay and ProgramDayItems
        /// unchanged.
        /// </summary>
        private void DayChanged(object sender)
        {
            var changedDay = (WeekDays)sender;
            this.WizardSharedData.CurrentDay = changedDay;
            SetTitle(changedDay);
        }

        /// <summary>
        /// Inserts the localized day name into the title template and upper-cases the result. A
        /// value outside the seven days leaves Title unchanged.
        /// </summary>
        private void SetTitle(WeekDays dow)
        {
            switch (dow)
            {
                case WeekDays.Monday:
                    this.Title = string.Format(AppResources.WIZARD_TITLE_EDITDAY, AppResources.Monday).ToUpper();
                    break;
                case WeekDays.Tuesday:
                    this.Title = string.Format(AppResources.WIZARD_TITLE_EDITDAY, AppResources.Tuesday).ToUpper();
                    break;
                case WeekDays.Wednesday:
                    this.Title = string.Format(AppResources.WIZARD_TITLE_EDITDAY, AppResources.Wednesday).ToUpper();
                    break;
                case WeekDays.Thursday:
                    this.Title = string.Format(AppResources.WIZARD_TITLE_EDITDAY, AppResources.Thursday).ToUpper();
                    break;
                case WeekDays.Friday:
                    this.Title = string.Format(AppResources.WIZARD_TITLE_EDITDAY, AppResources.Friday).ToUpper();
                    break;
                case WeekDays.Saturday:
                    this.Title = string.Format(AppResources.WIZARD_TITLE_EDITDAY, AppResources.Saturday).ToUpper();
                    break;
                case WeekDays.Sunday:
                    this.Title = string.Format(AppResources.WIZARD_TITLE_EDITDAY, AppResources.Sunday).ToUpper();
                    break;
            }
        }

        /// <summary>
        /// Hands the same data provider to the resolved AddTimeSlotViewModel, so a slot added there
        /// goes into this screen's program. It then signals the navigator's view controller with
        /// the add-time-slot function result.
        /// </summary>
        private void AddTimeSlot(object item)
        {
            IsOperationRunning = true;
            var addDatagramViewModel = Bootstrapper.Instance.Container.Resolve<AddTimeSlotViewModel>();
            addDatagramViewModel?.SetDataProvider(this.dataProvider);
            var ctr = Navigator.View(this);
            ctr.OnFunctionResult(ctr.lcPagesType, enPageFunctionResult.LightAndThermoAddTimeSlot, null);
            SetToFalseIsOperationRunning(OperationDelay);
        }

        #endregion
    }
}
