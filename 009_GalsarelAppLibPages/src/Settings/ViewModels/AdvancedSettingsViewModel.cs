/*
 * Drives an advanced thermostat settings screen: on each show it loads the gateway's
 * configuration, pulls out-of-range setpoints back into bounds, and fills pickers for protection
 * temperatures, regulation bands, temperature format, beep, vibration and sensor calibration.
 * Changing the temperature format is the central path: the SelectedTemperatureFormat setter calls
 * ReLoadPickerValues, which rebuilds every picker list in the new unit and converts the current
 * selections to match. The first reload reads values from the configuration, and later reloads
 * convert the values already on screen. The OK command gathers all selections back into Celsius,
 * invariant-formatted values and passes them to the page master as an AdvancedSettings request.
 */
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Navigation;
using Galsarel.App.LibPages.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Galsarel.App.Common;
using Galsarel.App.Common.CustomApp;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.XmlStoreData;
using Xamarin.Forms;
using CheckConnectivity;

namespace Galsarel.App.LibPages.Settings.ViewModels
{
    #region AdvancedSettingsViewModel

    /// <summary>
    /// Holds the configuration snapshot, the picker item lists and the current selections that the
    /// page binds to. The temperature format selection decides the unit of every protection, band
    /// and calibration value held here.
    /// </summary>
    public class AdvancedSettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// False until ReLoadPickerValues has finished once. While false, a reload takes its
        /// protection values from the stored configuration. After that, a reload treats the
        /// on-screen values as being in the other unit and converts them.
        /// </summary>
        private bool _pickersSet;

        /// <summary>
        /// Values written to and read from the configuration as plain strings. They are separate
        /// from the localized AppResources texts shown in the pickers.
        /// </summary>
        private const string OnMode = "ON";
        private const string OffMode = "OFF";
        private const string Celsius = "CELSIUS";
        private const string Fahrenheit = "FAHRENHEIT";
        private const string Heating = "HEATING";
        private const string Cooling = "COOLING";
        /// <summary>
        /// Formats displayed temperatures with one decimal place.
        /// </summary>
        private const string StringFormat = "f1";
        private const string DegreesSymbol = "°";
        private readonly cCheckConnectivity _checkConnectivity;

        #region Fields
        /// <summary>
        /// Picker lists are nested collections. GetTempInRange and ReLoadPickerValues read the
        /// integer entries at index 0 and the decimal entries at index 2.
        /// </summary>
        private ObservableCollection<object> _calibrationItems;
        private decimal _selectedCalibrationValue;
        private decimal _heatingProtection;
        private decimal _coolingProtection;
        private ObservableCollection<object> _heatingTemperatureItems;
        private ObservableCollection<object> _coolingTemperatureItems;
        private ObservableCollection<string> _temperatureFormatItems;
        private ObservableCollection<string> _beepStatusItems;
        private ObservableCollection<string> _vibrationStatusItems;
        private ThermostatConfigurationProvider _currentConfiguration;
        private string _selectedBeepStatus;
        private string _selectedVibrationStatus;
        private string _selectedTemperatureFormat;
        /// <summary>
        /// Calibration offset in Celsius, parsed from the configuration and subtracted from the
        /// gateway reading for display.
        /// </summary>
        private decimal _presetCalibrationValue;
        private CalibrationStatus _calibrationSteps;
        private ObservableCollection<string> _systemModeValues;
        private string _selectedHeatingSystemMode;
        private string _selectedCoolingSystemMode;

        #endregion //Fields

        public ICommand OkCommand { get; set; }

        public ICommand CalibrateCommand { get; set; }

        public ICommand CancelCalibrationCommand { get; set; }

        public ICommand DeleteCalibrationCommand { get; set; }

        public ICommand SelectedItemChangedCommand { get; set; }

        #region Constructor

        /// <summary>
        /// The item lists must exist before SetPickerValues runs, because it indexes them and then
        /// sets the format, which fires the first ReLoadPickerValues.
        /// </summary>
        public AdvancedSettingsViewModel(INavigator navigator) : base()
        {
            Navigator = navigator;

            _checkConnectivity = DependencyService.Get<cCheckConnectivity>();

            OkCommand = new Command(OnOkCommand);
            CalibrateCommand = new Command(CalibrateClicked);
            CancelCalibrationCommand = new Command(CancelCalibrationClicked);
            DeleteCalibrationCommand = new Command(DeleteCalibrationClicked);
            SelectedItemChangedCommand = new Command(SelectedItemChanged);
            TemperatureFormatItems = new ObservableCollection<string> { AppResources.CELSIUS, AppResources.FAHRENHEIT };
            BeepStatusItems = new ObservableCollection<string> { AppResources.ON_MODE, AppResources.OFF_MODE };
            VibrationStatusItems = new ObservableCollection<string> { AppResources.ON_MODE, AppResources.OFF_MODE };
            SetPickerValues();
        }

        #endregion // Constructor

        #region Override Method
        /// <summary>
        /// Rebuilds the whole screen state from a new configuration snapshot each time the page
        /// appears. The spinner is stopped in finally, so it stops even when parsing throws partway
        /// through.
        /// </summary>
        protected override void OnShowEvent()
        {
            try
            {
                base.OnShowEvent();
                CurrentConfiguration = new ThermostatConfigurationProvider(cAppDataLogin.Instance.User, cAppData.Instance.PlantID, cAppData.Instance.GatewayID);
                // Must run before GenerateTemperatureItems, which parses the same setpoint strings
                // this call may rewrite.
                CheckTemperaturesRanges();
                // Writes the backing field directly, so the setter's notifications do not fire. A
                // failed parse leaves the field at 0. The explicit OnPropertyChanged calls at the
                // end cover the display strings that depend on this value.
                decimal.TryParse(CurrentConfiguration.Ambient_temperature_calibration, NumberStyles.Any, CultureInfo.InvariantCulture, out _presetCalibrationValue);

                // A stored offset that rounds to 0.0 counts as no calibration. For example, 0.03
                // rounds to 0.0 and gives CalibrationNotDone, while 0.3 gives CalibrationDone.
                CalibrationSteps = Math.Round(PresetCalibrationValue, 1) == 0.0M ? CalibrationStatus.CalibrationNotDone : CalibrationStatus.CalibrationDone;

                // If this assignment changes the format, the setter runs ReLoadPickerValues, which
                // converts the previous selections. The lines below then overwrite them from the
                // configuration.
                SelectedTemperatureFormat = Celsius.Equals(CurrentConfiguration.Temperature_format) ? TemperatureFormatItems[0] : TemperatureFormatItems[1];
                SelectedBeepStatus = OnMode.Equals(CurrentConfiguration.Buzzer_enable) ? BeepStatusItems[0] : BeepStatusItems[1];
                SelectedVibrationStatus = OnMode.Equals(CurrentConfiguration.Haptic_enable) ? VibrationStatusItems[0] : VibrationStatusItems[1];

                // The constructor put the Celsius text at index 0, so this comparison is true only
                // when Celsius is selected.
                GenerateTemperatureItems(SelectedTemperatureFormat == TemperatureFormatItems[0]);

                if (SelectedTemperatureFormat == AppResources.CELSIUS)
                {
                    // The configuration stores Celsius with a '.' separator. The value is rounded
                    // to one decimal and then clamped to the bounds of the newly generated picker
                    // list.
                    var currentHeatingProtection = Math.Round(decimal.Parse(CurrentConfiguration.Heating_protection_temperature, CultureInfo.InvariantCulture), 1);
                    HeatingProtection = GetTempInRange(currentHeatingProtection, HeatingTemperatureItems);

                    var currentCoolingProtection = Math.Round(decimal.Parse(CurrentConfiguration.Cooling_protection_temperature, CultureInfo.InvariantCulture), 1);
                    CoolingProtection = GetTempInRange(currentCoolingProtection, CoolingTemperatureItems);

                    // The band selection is the first three characters of the stored band, with
                    // '.' swapped for the current UI culture's currency decimal separator. For
                    // example, "1.5" becomes "1,5" under a comma culture. A null band gives a null
                    // selection.
                    SelectedHeatingSystemMode = CurrentConfiguration?.Heating_regulation_band?.Substring(0, 3).Replace(".", CultureInfo.CurrentUICulture.NumberFormat.CurrencyDecimalSeparator);
                    SelectedCoolingSystemMode = CurrentConfiguration?.Cooling_regulation_band?.Substring(0, 3).Replace(".", CultureInfo.CurrentUICulture.NumberFormat.CurrencyDecimalSeparator);
                }
                else
                {
                    // The stored Celsius protection temperature is converted to Fahrenheit before
                    // rounding and clamping, because the picker lists were just generated in
                    // Fahrenheit.
                    var currentHeatingProtection = Math.Round(DataCommon.CelsiusToFahrenheit(decimal.Parse(CurrentConfiguration.Heating_protection_temperature, CultureInfo.InvariantCulture)), 1);
                    HeatingProtection = GetTempInRange(currentHeatingProtection, HeatingTemperatureItems);

                    var currentCoolingProtection = Math.Round(DataCommon.CelsiusToFahrenheit(decimal.Parse(CurrentConfiguration.Cooling_protection_temperature, CultureInfo.InvariantCulture)), 1);
                    CoolingProtection = GetTempInRange(currentCoolingProtection, CoolingTemperatureItems);

                    // The same three-character band text is parsed with the current culture and
                    // passed through DataCommon.SystemModeCelsiusToFahrenheit to give the
                    // displayed value.
                    SelectedHeatingSystemMode = DataCommon.SystemModeCelsiusToFahrenheit(Decimal.Parse(CurrentConfiguration?.Heating_regulation_band?.Substring(0, 3).Replace(".", CultureInfo.CurrentUICulture.NumberFormat.CurrencyDecimalSeparator))).ToString();
                    SelectedCoolingSystemMode = DataCommon.SystemModeCelsiusToFahrenheit(Decimal.Parse(CurrentConfiguration?.Cooling_regulation_band?.Substring(0, 3).Replace(".", CultureInfo.CurrentUICulture.NumberFormat.CurrencyDecimalSeparator))).ToString();
                }

                OnPropertyChanged(nameof(ThermostatMeasuredTemperature));
                OnPropertyChanged(nameof(PresetCalibrationDegrees));
            }
            catch (Exception)
            {
            }
            finally
            {
                Navigator.View<AdvancedSettingsViewModel>(this).StopSpinningOperation();
            }

        }
        /// <summary>
        /// Replaces any parsable setpoint that falls outside its limits and writes the replacement
        /// back into CurrentConfiguration as an invariant string. Protection temperatures are then
        /// kept outside the span of the comfort setpoints. A string that fails to parse is left
        /// unchanged in the configuration, but its out variable is 0, and that 0 takes part in the
        /// min and max below.
        /// </summary>
        private void CheckTemperaturesRanges()
        {
            // based on other temperature ranges
            // heating items min = 3, max = 40
            if (decimal.TryParse(CurrentConfiguration.Heating_day_temperature, NumberStyles.Any, CultureInfo.InvariantCulture, out var heatingDayTemp))
            {
                if (heatingDayTemp < 3 || heatingDayTemp > 40)
                {
                    // An out-of-range heating setpoint is replaced with 25.0, stored as "25.0".
                    heatingDayTemp = 25.0M;
                    CurrentConfiguration.Heating_day_temperature = heatingDayTemp.ToString(CultureInfo.InvariantCulture);

                }
            }

            if (decimal.TryParse(CurrentConfiguration.Heating_away_temperature, NumberStyles.Any, CultureInfo.InvariantCulture, out var heatingAwayTemp))
            {
                if (heatingAwayTemp < 3 || heatingAwayTemp > 40)
                {
                    heatingAwayTemp = 25.0M;
                    CurrentConfiguration.Heating_away_temperature = heatingAwayTemp.ToString(CultureInfo.InvariantCulture);
                }
            }

            if (decimal.TryParse(CurrentConfiguration.Heating_night_temperature, NumberStyles.Any, CultureInfo.InvariantCulture, out var heatingNightTemp))
            {
                if (heatingNightTemp < 3 || heatingNightTemp > 40)
                {
                    heatingNightTemp = 25.0M;
                    CurrentConfiguration.Heating_night_temperature = heatingNightTemp.ToString(CultureInfo.InvariantCulture);
                }
            }

            // cooling items min = 3, max = 40
            if (decimal.TryParse(CurrentConfiguration.Cooling_day_temperature, NumberStyles.Any, CultureInfo.InvariantCulture, out var coolingDayTemp))
            {
                if (coolingDayTemp < 3 || coolingDayTemp > 40)
                {
                    // An out-of-range cooling setpoint is replaced with 35.0.
                    coolingDayTemp = 35.0M;
                    CurrentConfiguration.Cooling_day_temperature = coolingDayTemp.ToString(CultureInfo.InvariantCulture);
                }
            }

            if (decimal.TryParse(CurrentConfiguration.Cooling_away_temperature, NumberStyles.Any, CultureInfo.InvariantCulture, out var coolingAwayTemp))
            {
                if (coolingAwayTemp < 3 || coolingAwayTemp > 40)
                {
                    coolingAwayTemp = 35.0M;
                    CurrentConfiguration.Cooling_away_temperature = coolingAwayTemp.ToString(CultureInfo.InvariantCulture);
                }
            }

            if (decimal.TryParse(CurrentConfiguration.Cooling_night_temperature, NumberStyles.Any, CultureInfo.InvariantCulture, out var coolingNightTemp))
            {
                if (coolingNightTemp < 3 || coolingNightTemp > 40)
                {
                    coolingNightTemp = 35.0M;
                    CurrentConfiguration.Cooling_night_temperature = coolingNightTemp.ToString(CultureInfo.InvariantCulture);
                }
            }

            // Cooling protection must lie above every cooling setpoint, and heating protection
            // below every heating setpoint. For example, cooling setpoints 26, 30 and 28 give a
            // maximum of 30, and heating setpoints 20, 16 and 18 give a minimum of 16.
            var maxCoolingItem = new List<decimal> { coolingDayTemp, coolingAwayTemp, coolingNightTemp }.Max();

            var minHeatingItem = new List<decimal> { heatingDayTemp, heatingAwayTemp, heatingNightTemp }.Min();


            // heating protection min = 3,  max = min heating items
            if (decimal.TryParse(CurrentConfiguration.Heating_protection_temperature, NumberStyles.Any, CultureInfo.InvariantCulture, out var heatingProtection))
            {
                if (heatingProtection < 3 || heatingProtection > minHeatingItem)
                {
                    // Continuing the example, a heating protection of 17 exceeds 16 and becomes
                    // 15.9, one tenth below the lowest heating setpoint.
                    heatingProtection = minHeatingItem - 0.1M;
                    CurrentConfiguration.Heating_protection_temperature = heatingProtection.ToString(CultureInfo.InvariantCulture);
                }
            }

            // cooling protection min = max cooling items,  max = 40
            if (decimal.TryParse(CurrentConfiguration.Cooling_protection_temperature, NumberStyles.Any, CultureInfo.InvariantCulture, out var coolingProtection))
            {
                if (coolingProtection < maxCoolingItem || coolingProtection > 40)
                {
                    // Continuing the example, a cooling protection of 29 is below 30 and becomes
                    // 30.1, one tenth above the highest cooling setpoint.
                    coolingProtection = maxCoolingItem + 0.1M;
                    CurrentConfiguration.Cooling_protection_temperature = coolingProtection.ToString(CultureInfo.InvariantCulture);
                }
            }
            
        }

        #endregion // Override Method

        #region Properties

        public ObservableCollection<object> CalibrationItems
        {
            get => _calibrationItems;
            set
            {
                if (_calibrationItems != value)
                {
                    _calibrationItems = value;
                    OnPropertyChanged(nameof(CalibrationItems));
                }
            }
        }

        /// <summary>
        /// Holds a picker reading, not an offset. It is in the selected unit, and OnOkCommand turns
        /// it into an offset from ThermoTemp.
        /// </summary>
        public decimal SelectedCalibrationValue
        {
            get => _selectedCalibrationValue;
            set
            {
                _selectedCalibrationValue = value;
                OnPropertyChanged(nameof(SelectedCalibrationValue));
            }
        }

        /// <summary>
        /// Holds the value in the currently selected unit. ReLoadPickerValues converts it whenever
        /// the format changes, and OnOkCommand converts it back to Celsius.
        /// </summary>
        public decimal HeatingProtection
        {
            get => _heatingProtection;
            set
            {
                _heatingProtection = value;
                OnPropertyChanged(nameof(HeatingProtection));
            }
        }

        public decimal CoolingProtection
        {
            get => _coolingProtection;
            set
            {
                try
                {
                    _coolingProtection = value;
                }
                catch (Exception exc)
                {
                    TraceIt("AdvancedSettingsViewModel", "CoolingProtection", "Exception occurred while set CoolingProtection ", cLogger.enLoggingType.kError, exc);
                }

                OnPropertyChanged(nameof(CoolingProtection));
            }
        }

        public ObservableCollection<object> HeatingTemperatureItems
        {
            get => _heatingTemperatureItems;
            set
            {
                if (_heatingTemperatureItems != value)
                {
                    _heatingTemperatureItems = value;
                    OnPropertyChanged(nameof(HeatingTemperatureItems));
                }
            }
        }

        public ObservableCollection<object> CoolingTemperatureItems
        {
            get => _coolingTemperatureItems;
            set
            {
                if (_coolingTemperatureItems != value)
                {
                    _coolingTemperatureItems = value;
                    OnPropertyChanged(nameof(CoolingTemperatureItems));
                }
            }
        }

        public ObservableCollection<string> TemperatureFormatItems
        {
            get => _temperatureFormatItems;
            set
            {
                _temperatureFormatItems = value;
                OnPropertyChanged(nameof(TemperatureFormatItems));
            }
        }


        public ObservableCollection<string> BeepStatusItems
        {
            get => _beepStatusItems;
            set
            {
                _beepStatusItems = value;
                OnPropertyChanged(nameof(BeepStatusItems));
            }
        }

        public ObservableCollection<string> VibrationStatusItems
        {
            get => _vibrationStatusItems;
            set
            {
                _vibrationStatusItems = value;
                OnPropertyChanged(nameof(VibrationStatusItems));
            }
        }

        public ThermostatConfigurationProvider CurrentConfiguration
        {
            // Lazily creates a configuration for the current user, plant and gateway if none is
            // set. OnShowEvent replaces it with a new instance on every show.
            get => _currentConfiguration ??= new ThermostatConfigurationProvider(cAppDataLogin.Instance.User, cAppData.Instance.PlantID, cAppData.Instance.GatewayID);

            set
            {
                if (_currentConfiguration != value)
                {
                    _currentConfiguration = value;
                    OnPropertyChanged(nameof(CurrentConfiguration));
                }
            }
        }

        public string SelectedBeepStatus
        {
            get => _selectedBeepStatus;
            set
            {
                if (_selectedBeepStatus != value)
                {
                    _selectedBeepStatus = value;
                    OnPropertyChanged(nameof(SelectedBeepStatus));
                }
            }
        }

        public string SelectedVibrationStatus
        {
            get => _selectedVibrationStatus;
            set
            {
                if (_selectedVibrationStatus != value)
                {
                    _selectedVibrationStatus = value;
                    OnPropertyChanged(nameof(SelectedVibrationStatus));
                }
            }
        }

        /// <summary>
        /// This setter drives format switching. It refreshes the two display strings and then calls
        /// SelectedItemChanged, which reloads every picker in the new unit. The chain only runs
        /// when the value actually changes.
        /// </summary>
        public string SelectedTemperatureFormat
        {
            get => _selectedTemperatureFormat;
            set
            {
                if (_selectedTemperatureFormat != value)
                {
                    _selectedTemperatureFormat = value;
                    OnPropertyChanged(nameof(SelectedTemperatureFormat));
                    OnPropertyChanged(nameof(ThermostatMeasuredTemperature));
                    OnPropertyChanged(nameof(PresetCalibrationDegrees));
                    SelectedItemChanged();
                }
            }
        }

        public decimal PresetCalibrationValue
        {
            get => _presetCalibrationValue;
            set
            {
                if (_presetCalibrationValue != value)
                {
                    _presetCalibrationValue = value;
                    OnPropertyChanged(nameof(PresetCalibrationValue));
                    OnPropertyChanged(nameof(PresetCalibrationDegrees));
                }
            }
        }

        /// <summary>
        /// Despite its name, this shows the gateway's raw reading, ThermoTemp, with one decimal and
        /// a degree sign. In Fahrenheit mode the reading is converted first.
        /// </summary>
        public string PresetCalibrationDegrees
        {
            get
            {
                if (SelectedTemperatureFormat == AppResources.CELSIUS)
                    return ThermoTemp.ToString(StringFormat, NumberFormatInfo.CurrentInfo) + DegreesSymbol;
                return DataCommon.CelsiusToFahrenheit(ThermoTemp).ToString(StringFormat, NumberFormatInfo.CurrentInfo) + DegreesSymbol;
            }
        }

        /// <summary>
        /// Shows the reading minus the stored offset, rounded to one decimal. For example, a
        /// reading of 21.3 with a preset of 0.5 shows "20.8°" in Celsius. In Fahrenheit mode the
        /// difference is converted before rounding.
        /// </summary>
        public string ThermostatMeasuredTemperature
        {
            get
            {
                if (SelectedTemperatureFormat == AppResources.CELSIUS)
                    return Math.Round(ThermoTemp - PresetCalibrationValue, 1).ToString(StringFormat, NumberFormatInfo.CurrentInfo) + DegreesSymbol;
                return Math.Round(DataCommon.CelsiusToFahrenheit(ThermoTemp - PresetCalibrationValue), 1).ToString(StringFormat, NumberFormatInfo.CurrentInfo) + DegreesSymbol;

            }
        }
        /// <summary>
        /// Looks up the current plant by PlantID, then its gateway by GatewayID, and reads the live
        /// ambient temperature. It is re-evaluated on every access, so each display refresh sees
        /// the latest status.
        /// </summary>
        public decimal ThermoTemp => cAppData.Instance.PlantGatewaysInfo.Find(plant => plant.ID == cAppData.Instance.PlantID).Gateways.Find(gw => gw.ID == cAppData.Instance.GatewayID).Status.Ambient_temperature_value;

        public CalibrationStatus CalibrationSteps
        {
            get => _calibrationSteps;
            set
            {
                if (_calibrationSteps != value)
                {
                    _calibrationSteps = value;
                    OnPropertyChanged(nameof(CalibrationSteps));
                }
            }
        }

        public ObservableCollection<string> SystemModeValues
        {
            get => _systemModeValues;
            set
            {
                if (_systemModeValues != value)
                {
                    _systemModeValues = value;
                    OnPropertyChanged(nameof(SystemModeValues));
                }
            }
        }

        /// <summary>
        /// Holds the band as text in the current culture's format. OnOkCommand normalises it back
        /// to a '.' separator before sending.
        /// </summary>
        public string SelectedHeatingSystemMode
        {
            get => _selectedHeatingSystemMode;
            set
            {
                if (_selectedHeatingSystemMode != value)
                {
                    _selectedHeatingSystemMode = value;
                    OnPropertyChanged(nameof(SelectedHeatingSystemMode));
                }
            }
        }
        public string SelectedCoolingSystemMode
        {
            get => _selectedCoolingSystemMode;
            set
            {
                if (_selectedCoolingSystemMode != value)
                {
                    _selectedCoolingSystemMode = value;
                    OnPropertyChanged(nameof(SelectedCoolingSystemMode));
                }
            }
        }

        #endregion // Properties

        #region CommandsActions

        /// <summary>
        /// Builds one dictionary of Celsius, invariant-formatted settings and sends it to the page
        /// master. The IsOperationRunning guard, released after OperationDelay, ignores repeat
        /// taps. The command also returns early when the view is not a cPageMasterTypeContent.
        /// </summary>
        private void OnOkCommand()
        {
            if (IsOperationRunning || Navigator.View<AdvancedSettingsViewModel>(this) is not cPageMasterTypeContent _pageMaster)
                return;

            IsOperationRunning = true;

            var confMsgValues = new Dictionary<string, object>();
            
            // A calibration offset is sent only while calibrating and only when the chosen reading
            // differs from the measured one. Choosing the measured value sends no offset.
            if (CalibrationSteps == CalibrationStatus.CalibrationInProgress)
            {
                if (SelectedTemperatureFormat.Equals(AppResources.CELSIUS) && Math.Round(SelectedCalibrationValue, 1) != Math.Round(ThermoTemp, 1))
                {
                    // The offset is the chosen reading minus the measured reading, each rounded to
                    // one decimal. For example, a chosen 21.5 and a measured 20.84 give 21.5 -
                    // 20.8 = 0.7.
                    confMsgValues.Add(cGlobalConst.lccCalibrateTemperature, (Math.Round(Math.Round(SelectedCalibrationValue, 1) - Math.Round(ThermoTemp, 1), 1)));
                    if (confMsgValues.Keys.Contains("calibrateTemperature"))
                    {
                        DependencyService.Get<ICustomApp>().FirebaseLogEvent(enFirebaseEvents.CalibrateTemperature, confMsgValues["calibrateTemperature"].ToString(), "");
                    }
                }
                else if (SelectedTemperatureFormat.Equals(AppResources.FAHRENHEIT) && Math.Round(SelectedCalibrationValue, 1) != Math.Round(DataCommon.CelsiusToFahrenheit(ThermoTemp), 1))
                {
                    // In Fahrenheit, the chosen reading goes through
                    // DataCommon.FahrenheitToCelsius and is rounded before the Celsius reading is
                    // subtracted, so the sent offset is in Celsius.
                    confMsgValues.Add(cGlobalConst.lccCalibrateTemperature, (Math.Round(Math.Round(DataCommon.FahrenheitToCelsius(SelectedCalibrationValue), 1) - Math.Round(ThermoTemp, 1), 1)));
                    if (confMsgValues.Keys.Contains("calibrateTemperature"))
                    {
                        DependencyService.Get<ICustomApp>().FirebaseLogEvent(enFirebaseEvents.CalibrateTemperature, confMsgValues["calibrateTemperature"].ToString(), "");
                    }
                }
            }

            if (SelectedTemperatureFormat.Equals(AppResources.FAHRENHEIT))
            {
                // Protection temperatures are held in Fahrenheit on screen and are converted back
                // to Celsius for the message.
                confMsgValues.Add(cGlobalConst.lccHeatingTemperatureSet, DataCommon.FahrenheitToCelsius(HeatingProtection));
                confMsgValues.Add(cGlobalConst.lccCoolingTemperatureSet, DataCommon.FahrenheitToCelsius(CoolingProtection));
                // The band text is parsed with the current culture, converted to Celsius, and
                // padded to the stored form. For example, a result of 1.5 becomes "1.500000" after
                // any ',' is turned into '.'. If parsing fails, the key is left out.
                if(decimal.TryParse(SelectedHeatingSystemMode, out decimal hSystemModeValue))
                    confMsgValues.Add(cGlobalConst.lccHeatingSystemTemperature,  (DataCommon.SystemModeFahrenheitToCelsius(hSystemModeValue).ToString().Replace(',', '.') + "00000"));
                if(decimal.TryParse(SelectedCoolingSystemMode, out decimal cSystemModeValue))
                    confMsgValues.Add(cGlobalConst.lccCoolingSystemTemperature, (DataCommon.SystemModeFahrenheitToCelsius(cSystemModeValue).ToString().Replace(',', '.') + "00000"));
            }
            else
            {
                // In Celsius the on-screen values are already in the unit that is sent.
                confMsgValues.Add(cGlobalConst.lccHeatingTemperatureSet, HeatingProtection);
                confMsgValues.Add(cGlobalConst.lccCoolingTemperatureSet, CoolingProtection);
                // A null selected mode is left out of the message, as a failed parse is in the
                // Fahrenheit branch.
                if (SelectedHeatingSystemMode != null)
                    confMsgValues.Add(cGlobalConst.lccHeatingSystemTemperature, (SelectedHeatingSystemMode.Replace(',', '.') + "00000"));
                if (SelectedCoolingSystemMode != null)
                    confMsgValues.Add(cGlobalConst.lccCoolingSystemTemperature, (SelectedCoolingSystemMode.Replace(',', '.') + "00000"));
            }

            // The localized picker texts are mapped back to the fixed configuration words.
            confMsgValues.Add(cGlobalConst.lccTemperatureFormatSet, SelectedTemperatureFormat == AppResources.CELSIUS ? Celsius : Fahrenheit);
            confMsgValues.Add(cGlobalConst.lccBeepStatusSet, SelectedBeepStatus == AppResources.ON_MODE ? OnMode : OffMode);
            confMsgValues.Add(cGlobalConst.lccVibrationStatusSet, SelectedVibrationStatus == AppResources.ON_MODE ? OnMode : OffMode);

            if (confMsgValues.ContainsKey("heatingSystemTemperature"))
                DependencyService.Get<ICustomApp>().FirebaseLogEvent(enFirebaseEvents.HeatingSystemTemperature, confMsgValues["heatingSystemTemperature"].ToString(), "");
            if (confMsgValues.ContainsKey("coolingSystemTemperature"))
                DependencyService.Get<ICustomApp>().FirebaseLogEvent(enFirebaseEvents.CoolingSystemTemperature, confMsgValues["coolingSystemTemperature"].ToString(), "");
            DependencyService.Get<ICustomApp>().FirebaseLogEvent(enFirebaseEvents.HeatingTemperatureSet, confMsgValues["heatingTemperatureSet"].ToString(), "");
            DependencyService.Get<ICustomApp>().FirebaseLogEvent(enFirebaseEvents.CoolingTemperatureSet, confMsgValues["coolingTemperatureSet"].ToString(), "");

            // The page master receives the request type and the dictionary.
            _pageMaster.OnActRequest(_pageMaster.lcPagesType, enPageRequestType.AdvancedSettings, confMsgValues);
         
            SetToFalseIsOperationRunning(OperationDelay);
        }

        /// <summary>
        /// Regenerates every picker list for the given format and brings the selections along. The
        /// first run takes protections from the configuration. Later runs convert the on-screen
        /// values from the other unit. In both cases the band selections are reset to the first
        /// generated value.
        /// </summary>
        private void ReLoadPickerValues(string tempFormatItem)
        {
            if (_pickersSet)
            {
                // Switching to Celsius, so the current values are taken to be in Fahrenheit.
                if (tempFormatItem == AppResources.CELSIUS)
                {
                    GenerateTemperatureItems(tempFormatItem == AppResources.CELSIUS);
                    var currentHeatingProtection = Math.Round(DataCommon.FahrenheitToCelsius(HeatingProtection), 1);
                    // The converted value is clamped into the new list's bounds, so a value that
                    // conversion pushed just past an end lands on that end.
                    HeatingProtection = GetTempInRange(currentHeatingProtection, HeatingTemperatureItems);

                    var currentCoolingProtection = Math.Round(DataCommon.FahrenheitToCelsius(CoolingProtection), 1);
                    CoolingProtection = GetTempInRange(currentCoolingProtection, CoolingTemperatureItems);

                    if (CalibrationSteps == CalibrationStatus.CalibrationInProgress)
                    {
                        // The calibration pick is converted and rounded to one decimal. If the
                        // resulting integer or decimal part is missing from the picker's lists,
                        // the selection falls back to the measured temperature.
                        SelectedCalibrationValue = Math.Round(DataCommon.FahrenheitToCelsius(SelectedCalibrationValue), 1);
                        var intPart = Math.Floor(SelectedCalibrationValue);
                        var decPart = Utils.GetDecimalPart(SelectedCalibrationValue);

                        if (CalibrationItems[0] is ObservableCollection<object> intColl)
                        {
                            if (CalibrationItems[2] is ObservableCollection<object> decColl)
                            {
                                if (!intColl.Contains(intPart.ToString()) || !decColl.Contains(decPart.ToString()))
                                {
                                    if (CalibrationItems.Count > 0)
                                    {
                                        SelectedCalibrationValue = ThermoTemp;
                                    }
                                }
                            }
                        }
                    }
                    // The previous band selection was in the other unit, so it is reset to the
                    // first value of the new list.
                    SelectedHeatingSystemMode = SystemModeValues[0];
                    SelectedCoolingSystemMode = SystemModeValues[0];
                }
                else
                {
                    GenerateTemperatureItems(tempFormatItem == AppResources.CELSIUS);
                    // Switching to Fahrenheit, so the current Celsius values are converted up
                    // before clamping.
                    var currentHeatingProtection = Math.Round(DataCommon.CelsiusToFahrenheit(HeatingProtection), 1);
                    HeatingProtection = GetTempInRange(currentHeatingProtection, HeatingTemperatureItems);

                    var currentCoolingProtection = Math.Round(DataCommon.CelsiusToFahrenheit(CoolingProtection), 1);
                    CoolingProtection = GetTempInRange(currentCoolingProtection, CoolingTemperatureItems);
                    if (CalibrationSteps == CalibrationStatus.CalibrationInProgress)
                    {
                        SelectedCalibrationValue = Math.Round(DataCommon.CelsiusToFahrenheit(SelectedCalibrationValue), 1);
                        var intPart = Math.Floor(SelectedCalibrationValue);
                        var decPart = Utils.GetDecimalPart(SelectedCalibrationValue);

                        if (CalibrationItems[0] is ObservableCollection<object> intColl)
                        {
                            if (CalibrationItems[2] is ObservableCollection<object> decColl)
                            {
                                if (!intColl.Contains(intPart.ToString()) || !decColl.Contains(decPart.ToString()))
                                {
                                    if (CalibrationItems.Count > 0)
                                    {
                                        // The fallback is the measured reading converted and
                                        // rounded, so it matches the Fahrenheit picker.
                                        SelectedCalibrationValue = Math.Round(DataCommon.CelsiusToFahrenheit(ThermoTemp), 1);
                                    }
                                }
                            }
                        }
                    }
                    SelectedHeatingSystemMode = SystemModeValues[0];
                    SelectedCoolingSystemMode = SystemModeValues[0];
                }

                return;
            }

            // First run: the protections come from the stored Celsius configuration rather than
            // from on-screen values, which are not yet meaningful.
            if (tempFormatItem == AppResources.CELSIUS)
            {
                GenerateTemperatureItems(tempFormatItem == AppResources.CELSIUS);
                var currentHeatingProtection = Math.Round(decimal.Parse(CurrentConfiguration.Heating_protection_temperature, CultureInfo.InvariantCulture), 1);
                HeatingProtection = GetTempInRange(currentHeatingProtection, HeatingTemperatureItems);

                var currentCoolingProtection = Math.Round(decimal.Parse(CurrentConfiguration.Cooling_protection_temperature, CultureInfo.InvariantCulture), 1);
                CoolingProtection = GetTempInRange(currentCoolingProtection, CoolingTemperatureItems);
                if (CalibrationSteps == CalibrationStatus.CalibrationInProgress)
                {
                    SelectedCalibrationValue = Math.Round(DataCommon.FahrenheitToCelsius(SelectedCalibrationValue), 1);
                    var intPart = Math.Floor(SelectedCalibrationValue);
                    var decPart = Utils.GetDecimalPart(SelectedCalibrationValue);

                    if (CalibrationItems[0] is ObservableCollection<object> intColl)
                    {
                        if (CalibrationItems[2] is ObservableCollection<object> decColl)
                        {
                            if (!intColl.Contains(intPart.ToString()) || !decColl.Contains(decPart.ToString()))
                            {
                                if (CalibrationItems.Count > 0)
                                {
                                    SelectedCalibrationValue = ThermoTemp;
                                }
                            }
                        }
                    }
                }
                SelectedHeatingSystemMode = SystemModeValues[0];
                SelectedCoolingSystemMode = SystemModeValues[0];
            }
            else
            {
                GenerateTemperatureItems(tempFormatItem == AppResources.CELSIUS);
                // First run in Fahrenheit: the stored Celsius values are converted before being
                // clamped to the Fahrenheit lists.
                var currentHeatingProtection = Math.Round(DataCommon.CelsiusToFahrenheit(decimal.Parse(CurrentConfiguration.Heating_protection_temperature, CultureInfo.InvariantCulture)), 1);
                HeatingProtection = GetTempInRange(currentHeatingProtection, HeatingTemperatureItems);

                var currentCoolingProtection = Math.Round(DataCommon.CelsiusToFahrenheit(decimal.Parse(CurrentConfiguration.Cooling_protection_temperature, CultureInfo.InvariantCulture)), 1);
                CoolingProtection = GetTempInRange(currentCoolingProtection, CoolingTemperatureItems);

                if (CalibrationSteps == CalibrationStatus.CalibrationInProgress)
                {

                    SelectedCalibrationValue = Math.Round(DataCommon.CelsiusToFahrenheit(SelectedCalibrationValue), 1);
                    var intPart = Math.Floor(SelectedCalibrationValue);
                    var decPart = Utils.GetDecimalPart(SelectedCalibrationValue);

                    if (CalibrationItems[0] is ObservableCollection<object> intColl)
                    {
                        if (CalibrationItems[2] is ObservableCollection<object> decColl)
                        {
                            if (!intColl.Contains(intPart.ToString()) || !decColl.Contains(decPart.ToString()))
                            {
                                if (CalibrationItems.Count > 0)
                                {
                                    SelectedCalibrationValue = Math.Round(DataCommon.CelsiusToFahrenheit(ThermoTemp), 1);
                                }
                            }
                        }
                    }
                }
                SelectedHeatingSystemMode = SystemModeValues[0];
                SelectedCoolingSystemMode = SystemModeValues[0];
            }

            // Set only here, at the end of the first pass. Every later call returns from the
            // branch above before reaching this line.
            _pickersSet = true;
        }

        /// <summary>
        /// Sets initial picker selections during construction. Beep and vibration both start on the
        /// first item of BeepStatusItems. The protections are parsed with AllowDecimalPoint only,
        /// so a signed or unparsable string yields 0. Setting the format last fires the first
        /// ReLoadPickerValues.
        /// </summary>
        private void SetPickerValues()
        {
            SelectedBeepStatus = BeepStatusItems[0];
            SelectedVibrationStatus = BeepStatusItems[0];

            GenerateTemperatureItems(true);

            decimal.TryParse(CurrentConfiguration.Heating_protection_temperature, NumberStyles.AllowDecimalPoint, NumberFormatInfo.InvariantInfo, out var heating);
            HeatingProtection = heating;
            decimal.TryParse(CurrentConfiguration.Cooling_protection_temperature, NumberStyles.AllowDecimalPoint, NumberFormatInfo.InvariantInfo, out var cooling);
            CoolingProtection = cooling;
            SelectedTemperatureFormat = TemperatureFormatItems[0];
        }

        /// <summary>
        /// Heating protection choices run from 3.0 up to the lowest heating setpoint, and cooling
        /// choices from the highest cooling setpoint up to 40.0. With setpoints of 16 and 30, that
        /// gives 3.0–16 and 30–40. The configuration strings are parsed invariantly, and an
        /// unparsable string throws.
        /// </summary>
        private void GenerateTemperatureItems(bool tempInCelsius)
        {
            var min = new List<decimal> { decimal.Parse(CurrentConfiguration.Heating_day_temperature, CultureInfo.InvariantCulture), decimal.Parse(CurrentConfiguration.Heating_away_temperature, CultureInfo.InvariantCulture), decimal.Parse(CurrentConfiguration.Heating_night_temperature, CultureInfo.InvariantCulture) }.Min();
            var max = new List<decimal> { decimal.Parse(CurrentConfiguration.Cooling_day_temperature, CultureInfo.InvariantCulture), decimal.Parse(CurrentConfiguration.Cooling_away_temperature, CultureInfo.InvariantCulture), decimal.Parse(CurrentConfiguration.Cooling_night_temperature, CultureInfo.InvariantCulture) }.Max();

            HeatingTemperatureItems = DataCommon.CreateTemperatureCollection(DataCommon.GenerateTemperatureValues(tempInCelsius, 3.0M, min, Heating));
            CoolingTemperatureItems = DataCommon.CreateTemperatureCollection(DataCommon.GenerateTemperatureValues(tempInCelsius, max, 40.0M, Cooling));

            // The calibration list is rebuilt only while a calibration is in progress. Otherwise
            // it keeps its earlier contents.
            if (CalibrationSteps == CalibrationStatus.CalibrationInProgress)
            {
                CalibrationItems = DataCommon.CreateTemperatureCollection(DataCommon.GenerateTemperatureValues(ThermoTemp, tempInCelsius));
            }

            SystemModeValues = DataCommon.GenerateSystemModeValues(tempInCelsius);
        }

        /// <summary>
        /// Starts a calibration. It builds the calibration picker around the current reading in the
        /// selected unit and preselects that reading rounded to one decimal, so confirming without
        /// a change sends no offset.
        /// </summary>
        private void CalibrateClicked()
        {
            CalibrationSteps = CalibrationStatus.CalibrationInProgress;

            CalibrationItems = DataCommon.CreateTemperatureCollection(DataCommon.GenerateTemperatureValues(ThermoTemp, SelectedTemperatureFormat == AppResources.CELSIUS));

            if (SelectedTemperatureFormat == AppResources.CELSIUS)
                SelectedCalibrationValue = Math.Round(ThermoTemp, 1);
            else
                SelectedCalibrationValue = Math.Round(DataCommon.CelsiusToFahrenheit(ThermoTemp), 1);
        }

        /// <summary>
        /// Leaves calibration mode without sending anything. CalibrationSteps becomes NotDone even
        /// if a preset offset exists, and the measured-temperature text is refreshed.
        /// </summary>
        private void CancelCalibrationClicked()
        {
            CalibrationSteps = CalibrationStatus.CalibrationNotDone;
            OnPropertyChanged(nameof(ThermostatMeasuredTemperature));
        }

        /// <summary>
        /// Sends a CalibrationDelete request with no payload. PresetCalibrationValue is not changed
        /// here, so the refreshed texts still use the current offset until the next show reloads
        /// it.
        /// </summary>
        private void DeleteCalibrationClicked()
        {
            cPageMasterTypeContent _pageMaster = Navigator.View<AdvancedSettingsViewModel>(this);
            _pageMaster.OnActRequest(_pageMaster.lcPagesType, enPageRequestType.CalibrationDelete, null);
            OnPropertyChanged(nameof(ThermostatMeasuredTemperature));
            OnPropertyChanged(nameof(PresetCalibrationDegrees));
        }

        /// <summary>
        /// The target of SelectedItemChangedCommand and of the format setter. It reloads every
        /// picker for the currently selected format.
        /// </summary>
        private void SelectedItemChanged()
        {
            ReLoadPickerValues(SelectedTemperatureFormat);
        }

        /// <summary>
        /// Clamps a value to the smallest and largest values a nested picker list can express. For
        /// example, integer entries "3" to "15" with decimal entries "0" to "9" give 3.0 and 15.9,
        /// so 16.2 returns 15.9. If either list is missing or either bound fails to parse, the
        /// value is returned unchanged.
        /// </summary>
        private decimal GetTempInRange(decimal currentTemperature, ObservableCollection<object> temperatureItemList)
        {
            if (temperatureItemList[0] is ObservableCollection<object> intTemperatures)
            {
                if (temperatureItemList[2] is ObservableCollection<object> decTemperatures)
                {
                    var minDecPart = decTemperatures.FirstOrDefault();
                    var maxDecPart = decTemperatures.LastOrDefault();

                    if (minDecPart != null && maxDecPart != null)
                    {
                        // The picker bounds are rebuilt as text from the first and last integer
                        // entries plus the first and last decimal entries, joined with the current
                        // culture's decimal separator, because decimal.TryParse without a
                        // culture argument parses with the current culture. The list is expected
                        // to hold integers at index 0 and decimals at index 2; index 1 is not read
                        // here.
                        var minVal = decimal.TryParse(intTemperatures.FirstOrDefault()?.ToString() + CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + minDecPart.ToString(), out var minTemp);
                        var maxVal = decimal.TryParse(intTemperatures.LastOrDefault()?.ToString() + CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + maxDecPart.ToString(), out var maxTemp);

                        if (minVal)
                        {
                            if (maxVal)
                            {
                                if (currentTemperature < minTemp) { return minTemp; }
                                else if (currentTemperature > maxTemp) { return maxTemp; }
                                else { return currentTemperature; }
                            }
                        }
                    }

                }
            }
            return currentTemperature;
        }

        #endregion //CommandsActions

    }

    #endregion //AdvancedSettingsViewModel

}
