/*
 * Lets a wizard step pick six thermostat preset temperatures (home, away and night, each for
 * heating and for cooling) and send them to the gateway. OnShowEvent takes the preset provider of
 * the profile being edited, reads the unit from the thermostat configuration and chooses heating
 * or cooling. SetTemperatureScreenValues then fills the picker rows and snaps each stored preset
 * onto them. Next writes the chosen values back as Celsius presets, builds daily programs,
 * rewrites the configuration XML and sends its text to the gateway, restoring the earlier XML on a
 * NACK. The temperature properties hold values in the display unit, and conversion to Celsius
 * happens only when saving.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Autofac;
using Galsarel.App.Common;
using Galsarel.App.Common.CustomApp;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.Commons.Enums;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Managers;
using Galsarel.App.LibPages.Navigation;
using Galsarel.App.LibPages.Service;
using Galsarel.App.LibPages.ViewModel;
using Galsarel.App.LibPages.XmlStoreData;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Wizard.ViewModels
{
    /// <summary>
    /// Wizard step view model. Next and Back report their outcome to the navigator's view through
    /// OnFunctionResult. Both set IsOperationRunning to true, which disables both commands, and
    /// then call SetToFalseIsOperationRunning with a delay.
    /// </summary>
    public class SetTemperatureProgramViewModel : WizardViewModelBase
    {
        #region PROPERITES & VARIABLES

        /// <summary>
        /// Resolved once in the constructor. Its EditProfileProvider supplies both the preset
        /// provider read in OnShowEvent and the CreateDailyPrograms call in Next.
        /// </summary>
        readonly ProfileManager _profileManager;

        /// <summary>
        /// Not readonly because OnShowEvent reassigns it each time the page is shown.
        /// SetTemperatureScreenValues, GetNewPresets and Next dereference it, so they depend on
        /// OnShowEvent having run first.
        /// </summary>
        TemperaturePresetProvider _temperatureProvider;

        /// <summary>
        /// Next uses it both to find the current gateway's connection and to send the configuration
        /// message.
        /// </summary>
        readonly IConnectionService _connectionService;

        /// <summary>
        /// Used only in Next, to log one analytics event per saved preset.
        /// </summary>
        readonly ICustomApp _customApp;

        public ICommand NextCommand { get; set; }
        public ICommand BackCommand { get; set; }
        public ICommand SwitchCommand { get; set; }
        /// <summary>
        /// Set from the thermostat configuration in OnShowEvent. When false, every displayed
        /// temperature is Fahrenheit and is converted to Celsius before it is stored or sent.
        /// </summary>
        public bool IsCelsius { get; set; }

        /// <summary>
        /// Picker data in which each element is itself a row collection. GetTempInRange reads row 0
        /// as whole-degree strings and row 2 as decimal-digit strings. SetTemperatureScreenValues
        /// replaces the whole collection, and the setter raises the change.
        /// </summary>
        ObservableCollection<object> _heatHomeTemperatureItems;
        public ObservableCollection<object> HeatHomeTemperatureItems
        {
            get
            {
                return _heatHomeTemperatureItems;
            }

            set
            {
                _heatHomeTemperatureItems = value;
                OnPropertyChanged("HeatHomeTemperatureItems");
            }
        }

        ObservableCollection<object> _heatAwayTemperatureItems;
        public  ObservableCollection<object> HeatAwayTemperatureItems
        {
            get
            {
                return _heatAwayTemperatureItems;
            }

            set
            {
                _heatAwayTemperatureItems = value;
                OnPropertyChanged("HeatAwayTemperatureItems");
            }
        }

        ObservableCollection<object> _heatNightTemperatureItems;
        public  ObservableCollection<object> HeatNightTemperatureItems
        {
            get
            {
                return _heatNightTemperatureItems;
            }

            set
            {
                _heatNightTemperatureItems = value;
                OnPropertyChanged("HeatNightTemperatureItems");
            }
        }

        /// <summary>
        /// Built with the heating flag set to false, so its values come from the cooling branch of
        /// GenerateTemperatureValues rather than the heating one.
        /// </summary>
        ObservableCollection<object> _coolHomeTemperatureItems;
        public  ObservableCollection<object> CoolHomeTemperatureItems
        {
            get
            {
                return _coolHomeTemperatureItems;
            }

            set
            {
                _coolHomeTemperatureItems = value;
                OnPropertyChanged("CoolHomeTemperatureItems");
            }
        }

        ObservableCollection<object> _coolAwayTemperatureItems;
        public  ObservableCollection<object> CoolAwayTemperatureItems
        {
            get
            {
                return _coolAwayTemperatureItems;
            }

            set
            {
                _coolAwayTemperatureItems = value;
                OnPropertyChanged("CoolAwayTemperatureItems");
            }
        }

        ObservableCollection<object> _coolNightTemperatureItems;
        public  ObservableCollection<object> CoolNightTemperatureItems
        {
            get
            {
                return _coolNightTemperatureItems;
            }

            set
            {
                _coolNightTemperatureItems = value;
                OnPropertyChanged("CoolNightTemperatureItems");
            }
        }

        /// <summary>
        /// Picked away temperature for heating, in the display unit chosen by IsCelsius.
        /// GetNewPresets and Next convert it to Celsius when IsCelsius is false.
        /// </summary>
        decimal _heatAwayTemperature;
        public decimal HeatAwayTemperature
        {
            get
            {
                return _heatAwayTemperature;
            }
            set
            {
                _heatAwayTemperature = value;
                OnPropertyChanged("HeatAwayTemperature");
            }
        }

        decimal _heatHomeTemperature;

        public decimal HeatHomeTemperature
        {
            get
            {
                return _heatHomeTemperature;
            }
            set
            {
                _heatHomeTemperature = value;
                OnPropertyChanged("HeatHomeTemperature");
            }
        }

        decimal _heatNightTemperature;
        public decimal HeatNightTemperature
        {
            get
            {
                return _heatNightTemperature;
            }
            set
            {
                _heatNightTemperature = value;
                OnPropertyChanged("HeatNightTemperature");
            }
        }

        decimal _coolAwayTemperature;
        public decimal CoolAwayTemperature
        {
            get { return _coolAwayTemperature; }
            set
            {
                _coolAwayTemperature = value;
                OnPropertyChanged("CoolAwayTemperature");
            }
        }

        decimal _coolHomeTemperature;
        public decimal CoolHomeTemperature
        {
            get { return _coolHomeTemperature; }
            set
            {
                _coolHomeTemperature = value;
                OnPropertyChanged("CoolHomeTemperature");
            }
        }

        decimal _coolNightTemperature;
        public decimal CoolNightTemperature
        {
            get
            {
                return _coolNightTemperature;
            }
            set
            {
                _coolNightTemperature = value;
                OnPropertyChanged("CoolNightTemperature");
            }
        }

        /// <summary>
        /// Starts true, but OnShowEvent overwrites it from the selected thermostat function. Its
        /// value decides whether WizardSharedData records a Thermostat or a Sensor program type.
        /// </summary>
        bool _heating = true;
        public bool HeatingEnabled
        {
            get { return _heating; }
            set 
            { 
                _heating = value;
                OnPropertyChanged("HeatingEnabled");
            }
        }
        #endregion

        #region CONSTRUCTOR

        /// <summary>
        /// Both commands stay disabled while IsOperationRunning is true. ProfileManager comes from
        /// the Autofac container of Bootstrapper, and the two services come from Xamarin's
        /// DependencyService.
        /// </summary>
        public SetTemperatureProgramViewModel(INavigator navigator)
        {
            Navigator = navigator;

            NextCommand = new Command(Next, () => !IsOperationRunning);
            BackCommand = new Command(Back, () => !IsOperationRunning);

            _profileManager = Bootstrapper.Instance.Container.Resolve<ProfileManager>();
            _connectionService = DependencyService.Get<IConnectionService>();

            _customApp = DependencyService.Get<ICustomApp>();
        }

        #endregion

        #region OVERRIDES

        /// <summary>
        /// Re-reads all state on each show. Returning to the page therefore discards unsaved picker
        /// choices and reloads them from the edit profile's preset provider.
        /// </summary>
        protected override void OnShowEvent()
        {
            base.OnShowEvent();

            _temperatureProvider = _profileManager.EditProfileProvider.TemperatureProvider;

            // A fresh provider is built from the logged-in user, plant and gateway only to read
            // the unit setting.
            ThermostatConfigurationProvider configProvider = new ThermostatConfigurationProvider(
                 cAppDataLogin.Instance.User,
                cAppData.Instance.PlantID,
                cAppData.Instance.GatewayID);

            IsCelsius = configProvider.IsCelsius;

            // When no function is selected, heating is assumed, so HeatingEnabled becomes true and
            // the program type becomes Thermostat.
            Constants.enFunction? function = cAppData.Instance.GetSelectedThermostatFunction();
            if (!function.HasValue)
            {
                function = Constants.enFunction.heating;
            }

            HeatingEnabled = function.Value == Constants.enFunction.heating;

            // Uses the backing field just set through HeatingEnabled; cooling maps to Sensor.
            WizardSharedData.TemperatureProgramType = _heating ? TemperatureProgramType.Thermostat : TemperatureProgramType.Sensor;
            OnPropertyChanged("HeatingEnabled");

            // Must run after _temperatureProvider and IsCelsius are set, since it reads both.
            SetTemperatureScreenValues();
        }

        #endregion

        #region METHODS

        /// <summary>
        /// Runs in two phases: local saves happen synchronously, and the gateway's answer arrives
        /// later through callbacks. The final SetToFalseIsOperationRunning call is reached as soon
        /// as the send call returns, not when a callback fires.
        /// </summary>
        void Next()
        {
            var view = Navigator.View<SetTemperatureProgramViewModel>(this);

            IsOperationRunning = true;

            // Looks up the connection registered under the current gateway ID. A missing key makes
            // FirstOrDefault yield a default pair whose Value is null. That case, a null
            // connection dictionary, or a connection with neither a local nor an MQTT link all end
            // in the NO_CONNECTION error.
            GatewayConnection gateway = _connectionService.GatewayConnections?.FirstOrDefault(gw => gw.Key == cAppData.Instance.GatewayID).Value;
            if (gateway != null && (gateway.LocalConnection || gateway.MQTTConnection))
            {
                // Daily programs are stored before the gateway answers, so a gateway NACK does not
                // undo them. The configuration XML, which holds the presets, is restored from this.
                ThermostatConfigurationProvider backup = new ThermostatConfigurationProvider(cAppDataLogin.Instance.User, cAppData.Instance.PlantID, cAppData.Instance.GatewayID);
                // Replaces the provider's presets with the eight entries from GetNewPresets and
                // saves them before anything is sent.
                _temperatureProvider.Items = GetNewPresets();
                _temperatureProvider.Save();

                // Passes the wizard data collected over the earlier steps so the edit profile can
                // build its daily programs.
                _profileManager.EditProfileProvider.CreateDailyPrograms(WizardSharedData);

                view.ShowSpinningOperation(AppResources.OPERATION_IN_PROGRESS);

                // A second provider is loaded here, after the preset save above. If it was not
                // loaded from file, nothing is sent and only the spinner is stopped.
                var thermostatConfigProvider = new ThermostatConfigurationProvider(
                    cAppDataLogin.Instance.User, 
                    cAppData.Instance.PlantID, 
                    cAppData.Instance.GatewayID);

                if (thermostatConfigProvider.LoadedFromFile)
                {
                    // Each preset is written as Celsius text with one decimal and a dot separator,
                    // whatever the device culture. For example, 21 becomes "21.0" and 21.5 stays
                    // "21.5". In Fahrenheit mode the value is converted first.
                    thermostatConfigProvider.Heating_day_temperature = IsCelsius
                        ? HeatHomeTemperature.ToString("f1",CultureInfo.InvariantCulture) 
                        : DataCommon.FahrenheitToCelsius(HeatHomeTemperature).ToString("f1",CultureInfo.InvariantCulture);
                    thermostatConfigProvider.Heating_away_temperature = IsCelsius ? 
                        HeatAwayTemperature.ToString("f1", CultureInfo.InvariantCulture) 
                        : DataCommon.FahrenheitToCelsius(HeatAwayTemperature).ToString("f1", CultureInfo.InvariantCulture);
                    thermostatConfigProvider.Heating_night_temperature = IsCelsius ? 
                        HeatNightTemperature.ToString("f1", CultureInfo.InvariantCulture) 
                        : DataCommon.FahrenheitToCelsius(HeatNightTemperature).ToString("f1", CultureInfo.InvariantCulture);

                    thermostatConfigProvider.Cooling_day_temperature = IsCelsius ? 
                      CoolHomeTemperature.ToString("f1", CultureInfo.InvariantCulture) 
                      : DataCommon.FahrenheitToCelsius(CoolHomeTemperature).ToString("f1", CultureInfo.InvariantCulture);
                    thermostatConfigProvider.Cooling_away_temperature = IsCelsius ? 
                        CoolAwayTemperature.ToString("f1", CultureInfo.InvariantCulture) 
                        : DataCommon.FahrenheitToCelsius(CoolAwayTemperature).ToString("f1", CultureInfo.InvariantCulture);
                    thermostatConfigProvider.Cooling_night_temperature = IsCelsius ? 
                        CoolNightTemperature.ToString("f1", CultureInfo.InvariantCulture) 
                        : DataCommon.FahrenheitToCelsius(CoolNightTemperature).ToString("f1", CultureInfo.InvariantCulture);

                    // Saving here makes the file read back below contain the six new temperatures.
                    thermostatConfigProvider.SaveToXml();

                    // Indices 2 to 7 skip the two protection entries that GetNewPresets places
                    // first. This logs one event for each of the six chosen presets, provided
                    // Items holds the list assigned above in that order.
                    for (var i = 2; i < 8; i++)
                    {
                        _customApp.FirebaseLogEvent(enFirebaseEvents.SetTemperatureProgramTemperatures, _temperatureProvider.Items[i].Temp.ToString(), "");
                    }

                    // The whole configuration file is sent as text under the
                    // thermostat_file_content key.
                    string configFileText = DependencyService
                        .Get<ISaveAndLoad>()
                        .LoadText(thermostatConfigProvider.ConfigurationPath);

                    var commandContentMessage = new Dictionary<string, string>
                    {
                        {"thermostat_file_content", configFileText}
                    };

                    // The first callback stops the spinner and reports TemperatureProgramSet with
                    // ConfirmPressed on the main thread. The second restores the backup
                    // configuration and shows the localized text for the NACK code for 2000.
                    _connectionService.SendMessageToGateway(
                        cAppData.Instance.GatewayID,
                        false,
                        "device_configuration/set",
                        enCommandContent.CommandThermostatConfigurationFileSet,
                        GatewayInteractionStatus.HandleNackThermostatConfigurationFileSet,
                        commandContentMessage,
                        -1,
                        () =>
                        {
                            view.StopSpinningOperation();
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                view.OnFunctionResult(
                                    enPagesType.TemperatureProgramSet,
                                    enPageFunctionResult.ConfirmPressed,
                                    null);
                            });
                        },
                        errorCode =>
                        {
                            backup.SaveToXml();

                            view.StopSpinningOperation();
                            // The error code is mapped by Constants.nackDescriFromCode, and the
                            // text of the result is used as the resource key.
                            view.ShowError(
                                 AppResources.ResourceManager.GetString(Constants.nackDescriFromCode(errorCode).ToString()),
                                2000);
                        });
                }
                else
                {
                    view.StopSpinningOperation();
                }
            }
            else
            {
                view.ShowError(AppResources.NO_CONNECTION, 2000);
            }

            // Reached on every path, including right after the send, before either callback has
            // run.
            SetToFalseIsOperationRunning(1000);
        }

        /// <summary>
        /// Hands BackPressed to the view with its own page type, so the navigator decides which
        /// page comes before. Nothing is saved.
        /// </summary>
        void Back()
        {
            IsOperationRunning = true;
            var tappedView = Navigator.View<SetTemperatureProgramViewModel>(this);

            tappedView.OnFunctionResult(
                 tappedView.lcPagesType,
                 enPageFunctionResult.BackPressed,
                 null);

            SetToFalseIsOperationRunning(OperationDelay);
        }

        #region SetTemperatureScreenValues

        /// <summary>
        /// Each of the six collections is built by its own call, so every picker gets a separate
        /// instance. Heating collections pass true to GenerateTemperatureValues and cooling
        /// collections pass false.
        /// </summary>
        void SetTemperatureScreenValues()
        {
            HeatHomeTemperatureItems = DataCommon.CreateTemperatureCollection(DataCommon.GenerateTemperatureValues(_temperatureProvider, true, IsCelsius));
            HeatAwayTemperatureItems = DataCommon.CreateTemperatureCollection(DataCommon.GenerateTemperatureValues(_temperatureProvider, true, IsCelsius));
            HeatNightTemperatureItems = DataCommon.CreateTemperatureCollection(DataCommon.GenerateTemperatureValues(_temperatureProvider, true, IsCelsius));

            CoolHomeTemperatureItems = DataCommon.CreateTemperatureCollection(DataCommon.GenerateTemperatureValues(_temperatureProvider, false, IsCelsius));
            CoolAwayTemperatureItems = DataCommon.CreateTemperatureCollection(DataCommon.GenerateTemperatureValues(_temperatureProvider, false, IsCelsius));
            CoolNightTemperatureItems = DataCommon.CreateTemperatureCollection(DataCommon.GenerateTemperatureValues(_temperatureProvider, false, IsCelsius));

            // Stored presets are Celsius. Each is rounded to one decimal with Math.Round's default
            // banker's rounding, so 20.25 becomes 20.2 and 20.35 becomes 20.4. When IsCelsius is
            // false, the value is converted to Fahrenheit before rounding. GetTempInRange then
            // snaps each result onto its picker.
            if (IsCelsius)
            {
                HeatHomeTemperature = GetTempInRange(
                    Math.Round(_temperatureProvider.GetTemp(TemperaturePresetType.Day, true), 1),
                    HeatHomeTemperatureItems
                );

                HeatNightTemperature = GetTempInRange(
                    Math.Round(_temperatureProvider.GetTemp(TemperaturePresetType.Night, true), 1),
                    HeatNightTemperatureItems
                );
                HeatAwayTemperature = GetTempInRange(
                    Math.Round(_temperatureProvider.GetTemp(TemperaturePresetType.Away, true), 1),
                    HeatAwayTemperatureItems
                );

                CoolHomeTemperature = GetTempInRange(
                    Math.Round(_temperatureProvider.GetTemp(TemperaturePresetType.Day, false), 1),
                    CoolHomeTemperatureItems
                );

                CoolNightTemperature = GetTempInRange(
                    Math.Round(_temperatureProvider.GetTemp(TemperaturePresetType.Night, false), 1),
                    CoolNightTemperatureItems
                );
                CoolAwayTemperature = GetTempInRange(
                    Math.Round(_temperatureProvider.GetTemp(TemperaturePresetType.Away, false), 1),
                    CoolAwayTemperatureItems
                );
            }
            else
            {
                HeatHomeTemperature = GetTempInRange(
                    Math.Round(DataCommon.CelsiusToFahrenheit(_temperatureProvider.GetTemp(TemperaturePresetType.Day, true)), 1),
                    HeatHomeTemperatureItems
                );

                HeatNightTemperature = GetTempInRange(
                    Math.Round(DataCommon.CelsiusToFahrenheit(_temperatureProvider.GetTemp(TemperaturePresetType.Night, true)), 1),
                    HeatNightTemperatureItems
                );
                HeatAwayTemperature = GetTempInRange(
                    Math.Round(DataCommon.CelsiusToFahrenheit(_temperatureProvider.GetTemp(TemperaturePresetType.Away, true)), 1),
                    HeatAwayTemperatureItems
                );

                CoolHomeTemperature = GetTempInRange(
                    Math.Round(DataCommon.CelsiusToFahrenheit(_temperatureProvider.GetTemp(TemperaturePresetType.Day, false)), 1),
                    CoolHomeTemperatureItems
                );

                CoolNightTemperature = GetTempInRange(
                    Math.Round(DataCommon.CelsiusToFahrenheit(_temperatureProvider.GetTemp(TemperaturePresetType.Night, false)), 1),
                    CoolNightTemperatureItems
                );
                CoolAwayTemperature = GetTempInRange(
                    Math.Round(DataCommon.CelsiusToFahrenheit(_temperatureProvider.GetTemp(TemperaturePresetType.Away, false)), 1),
                    CoolAwayTemperatureItems
                );
            }
        }

        #endregion

        #region GetTempInRange

        /// <summary>
        /// Returns temp unchanged when the picker can show it, and otherwise the picker's first
        /// value. The check splits temp into its floor (21 for 21.5) and the digit that
        /// Utils.GetDecimalPart gives, then looks for their text in row 0 and row 2. If either row
        /// is not an ObservableCollection&lt;object&gt;, no check is made and temp is returned as
        /// is.
        /// </summary>
        decimal GetTempInRange(decimal temp, ObservableCollection<object> temperatureItems)
        {
            decimal aInputIntegerPart =
                Math.Floor(temp);
            int aInputDecimalPart =
                Utils.GetDecimalPart(temp);

            ObservableCollection<object> firstRow = temperatureItems[0] as ObservableCollection<object>;
            if (firstRow==null)
                return temp;
            ObservableCollection<object> thirdRow = temperatureItems[2] as ObservableCollection<object>;
            if (thirdRow == null)
                return temp;
            // Contains uses object equality, so the rows must hold strings for a match. A miss in
            // either part triggers the fallback. For example, if row 0 has no "35", a temp of 35.0
            // is replaced by the first entries.
            if (!firstRow.Contains(aInputIntegerPart.ToString())
                ||
                !thirdRow.Contains(aInputDecimalPart.ToString()))
            {
                if (temperatureItems.Count > 0)
                {
                    var collection = temperatureItems.FirstOrDefault() as ObservableCollection<object>;
                    // The fallback is joined with the current UI culture's decimal separator and
                    // parsed with that culture. For example, "16" and "5" become 16.5.
                    temp = Convert.ToDecimal(collection?[0] + CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator + collection?[2], CultureInfo.CurrentUICulture);
                }
            }

            return temp;
        }

        #endregion

        #region GetNewPresets

        /// <summary>
        /// Builds eight Celsius entries: the two protection presets copied unchanged from the
        /// provider, then day, night and away for heating, then the same three for cooling. Day
        /// entries get HomeEndTime, night entries get WakeUpEndTime and away entries get
        /// HomeStartTime. Next relies on this order when it logs indices 2 to 7.
        /// </summary>
        List<TemperaturePresetEntry> GetNewPresets()
        {
            List<TemperaturePresetEntry> presets = new List<TemperaturePresetEntry>();

            // Default protection temperatures
            presets.Add(new TemperaturePresetEntry
            {
                ID = TemperaturePresetType.Protection,
                Function = "heating",
                Temp = _temperatureProvider.GetTemp(TemperaturePresetType.Protection, true),
                Unit = DefaultValues.Celsius
            });
            presets.Add(new TemperaturePresetEntry
            {
                ID = TemperaturePresetType.Protection,
                Function = "cooling",
                Temp = _temperatureProvider.GetTemp(TemperaturePresetType.Protection, false),
                Unit = DefaultValues.Celsius
            });

            // In Celsius mode the picked values are stored as they are. Otherwise each is
            // converted from Fahrenheit and rounded to one decimal.
            if (IsCelsius)
            {
                // Heating
                presets.Add(new TemperaturePresetEntry
                {
                    ID = TemperaturePresetType.Day,
                    Function = "heating",
                    Temp = _heatHomeTemperature,
                    Unit = DefaultValues.Celsius,
                    Time = DefaultValues.HomeEndTime
                });
                presets.Add(new TemperaturePresetEntry
                {
                    ID = TemperaturePresetType.Night,
                    Function = "heating",
                    Temp = _heatNightTemperature,
                    Unit = DefaultValues.Celsius,
                    Time = DefaultValues.WakeUpEndTime
                });
                presets.Add(new TemperaturePresetEntry
                {
                    ID = TemperaturePresetType.Away,
                    Function = "heating",
                    Temp = _heatAwayTemperature,
                    Unit = DefaultValues.Celsius,
                    Time = DefaultValues.HomeStartTime
                });

                //// Cooling
                presets.Add(new TemperaturePresetEntry
                {
                    ID = TemperaturePresetType.Day,
                    Function = "cooling",
                    Temp = _coolHomeTemperature,
                    Unit = DefaultValues.Celsius,
                    Time = DefaultValues.HomeEndTime
                });
                presets.Add(new TemperaturePresetEntry
                {
                    ID = TemperaturePresetType.Night,
                    Function = "cooling",
                    Temp = _coolNightTemperature,
                    Unit = DefaultValues.Celsius,
                    Time = DefaultValues.WakeUpEndTime
                });
                presets.Add(new TemperaturePresetEntry
                {
                    ID = TemperaturePresetType.Away,
                    Function = "cooling",
                    Temp = _coolAwayTemperature,
                    Unit = DefaultValues.Celsius,
                    Time = DefaultValues.HomeStartTime
                });
            }
            else
            {
                //// Heating
                presets.Add(new TemperaturePresetEntry
                {
                    ID = TemperaturePresetType.Day,
                    Function = "heating",
                    Temp =
                        Math.Round(
                            DataCommon.FahrenheitToCelsius(_heatHomeTemperature),
                            1),
                    Unit = DefaultValues.Celsius,
                    Time = DefaultValues.HomeEndTime
                });
                presets.Add(new TemperaturePresetEntry
                {
                    ID = TemperaturePresetType.Night,
                    Function = "heating",
                    Temp =
                        Math.Round(
                            DataCommon.FahrenheitToCelsius(_heatNightTemperature),
                            1),
                    Unit = DefaultValues.Celsius,
                    Time = DefaultValues.WakeUpEndTime
                });
                presets.Add(new TemperaturePresetEntry
                {
                    ID = TemperaturePresetType.Away,
                    Function = "heating",
                    Temp =
                        Math.Round(
                            DataCommon.FahrenheitToCelsius(_heatAwayTemperature),
                            1),
                    Unit = DefaultValues.Celsius,
                    Time = DefaultValues.HomeStartTime
                });

                //// Cooling
                presets.Add(new TemperaturePresetEntry
                {
                    ID = TemperaturePresetType.Day,
                    Function = "cooling",
                    Temp =
                        Math.Round(
                            DataCommon.FahrenheitToCelsius(_coolHomeTemperature),
                            1),
                    Unit = DefaultValues.Celsius,
                    Time = DefaultValues.HomeEndTime
                });
                presets.Add(new TemperaturePresetEntry
                {
                    ID = TemperaturePresetType.Night,
                    Function = "cooling",
                    Temp =
                        Math.Round(
                            DataCommon.FahrenheitToCelsius(_coolNightTemperature),
                            1),
                    Unit = DefaultValues.Celsius,
                    Time = DefaultValues.WakeUpEndTime
                });
                presets.Add(new TemperaturePresetEntry
                {
                    ID = TemperaturePresetType.Away,
                    Function = "cooling",
                    Temp =
                        Math.Round(
                            DataCommon.FahrenheitToCelsius(_coolAwayTemperature),
                            1),
                    Unit = DefaultValues.Celsius,
                    Time = DefaultValues.HomeStartTime
                });
            }

            return presets;
        }
        #endregion

        #endregion
    }
}
