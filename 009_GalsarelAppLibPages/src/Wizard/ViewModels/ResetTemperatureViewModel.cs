/*
 * Runs a two-step wizard page that resets the heating and then the cooling Home, Night and Away
 * temperature presets, then sends the thermostat configuration to the chosen gateway. SetData must
 * run first, because it supplies the Gateway and the TemperatureProvider that every later step
 * reads. Each time the page is shown it starts again at the heating step and reloads all stored
 * presets in the user's scale. The first Next saves the heating values and switches the same bound
 * properties to cooling. The second Next saves the cooling values, writes all eight presets in
 * Celsius, and sends the configuration file to the gateway behind a spinner.
 */
using System;
using System.Collections.Generic;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Autofac;
using CheckConnectivity;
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
    public class ResetTemperatureViewModel : WizardViewModelBase
    {
        /// <summary>
        /// Stays true until SetHeating reads the configured scale, so values are treated as Celsius
        /// if the page was never shown.
        /// </summary>
        private bool _isCelsius = true;
        /// <summary>
        /// Chooses which step the page is on. Next, the screen values and the colours all branch on
        /// it.
        /// </summary>
        private TemperatureProgramType _selectedTemperatureProgram;
        private string _resetTitle;
        private string _btnImage;
        private readonly cCheckConnectivity _checkConnectivity;
        private readonly IConnectionService _connectionService;
        private readonly ICustomApp _customApp;

        /// <summary>
        /// Services come from the Xamarin DependencyService. NextCommand can run only while
        /// IsOperationRunning is false, which blocks a second tap while a step is in progress.
        /// </summary>
        public ResetTemperatureViewModel(INavigator navigator)
        {
            Navigator = navigator;
            _checkConnectivity = DependencyService.Get<cCheckConnectivity>();
            _connectionService = DependencyService.Get<IConnectionService>();
            _customApp = DependencyService.Get<ICustomApp>();

            NextCommand = new Command(OnNextCommand, () => !IsOperationRunning);
        }

        /// <summary>
        /// Resets the page to the heating step before the base handling runs, which discards any
        /// unsent edits from an earlier visit.
        /// </summary>
        protected override void OnShowEvent()
        {
            SetHeating();
            base.OnShowEvent();
        }

        public ICommand NextCommand { get; set; }

        /// <summary>
        /// Set only by SetData. RetrieveConfigurationFromFS and the gateway send both read its
        /// PlantID and ID.
        /// </summary>
        private GWsInfo Gateway { get; set; }

        /// <summary>
        ///     Temperature Provider
        /// </summary>
        public TemperaturePresetProvider TemperatureProvider { get; set; }

        /// <summary>
        /// The three values bound to the pickers. Both steps share them and show them in the user's
        /// scale.
        /// </summary>
        private decimal _selectedHomeTemperature;
        private decimal _selectedAwayTemperature;
        private decimal _selectedNightTemperature;
        /// <summary>
        /// These hold values in the display scale once LoadTemperatureValues has run. OnNextCommand
        /// overwrites each group with Celsius when its step is confirmed, so every one is in
        /// Celsius by the time GetNewPresets reads them.
        /// </summary>
        private decimal _heatHomeTemperature;
        private decimal _heatAwayTemperature;
        private decimal _heatNightTemperature;
        /// <summary>
        /// The two protection values are never shown or edited. They are read in
        /// LoadTemperatureValues and written back unchanged.
        /// </summary>
        private decimal _heatProtectionTemperature;
        private decimal _coolHomeTemperature;
        private decimal _coolAwayTemperature;
        private decimal _coolNightTemperature;
        private decimal _coolProtectionTemperature;
        private Color _selectedHomeColor;
        private Color _selectedAwayColor;
        private Color _selectedNightColor;
        /// <summary>
        /// Each picker binds to its own collection, so each of the six is built separately even
        /// when its contents match another's.
        /// </summary>
        private ObservableCollection<object> _heatingNightTemperatureItems;
        private ObservableCollection<object> _heatingAwayTemperatureItems;
        private ObservableCollection<object> _heatingHomeTemperatureItems;
        private ObservableCollection<object> _coolingHomeTemperatureItems;
        private ObservableCollection<object> _coolingAwayTemperatureItems;
        private ObservableCollection<object> _coolingNightTemperatureItems;

        public ObservableCollection<object> HeatingNightTemperatureItems
        {
            get => _heatingNightTemperatureItems;
            set
            {
                _heatingNightTemperatureItems = value;
                OnPropertyChanged(nameof(HeatingNightTemperatureItems));
            }
        }

        public ObservableCollection<object> HeatingAwayTemperatureItems
        {
            get => _heatingAwayTemperatureItems;
            set
            {
                _heatingAwayTemperatureItems = value;
                OnPropertyChanged(nameof(HeatingAwayTemperatureItems));
            }
        }

        public ObservableCollection<object> HeatingHomeTemperatureItems
        {
            get => _heatingHomeTemperatureItems;
            set
            {
                _heatingHomeTemperatureItems = value;
                OnPropertyChanged(nameof(HeatingHomeTemperatureItems));
            }
        }

        public ObservableCollection<object> CoolingHomeTemperatureItems
        {
            get => _coolingHomeTemperatureItems;
            set
            {
                _coolingHomeTemperatureItems = value;
                OnPropertyChanged(nameof(CoolingHomeTemperatureItems));
            }
        }

        public ObservableCollection<object> CoolingAwayTemperatureItems
        {
            get => _coolingAwayTemperatureItems;
            set
            {
                _coolingAwayTemperatureItems = value;
                OnPropertyChanged(nameof(CoolingAwayTemperatureItems));
            }
        }

        public ObservableCollection<object> CoolingNightTemperatureItems
        {
            get => _coolingNightTemperatureItems;
            set
            {
                _coolingNightTemperatureItems = value;
                OnPropertyChanged(nameof(CoolingNightTemperatureItems));
            }
        }

        public Color SelectedAwayColor
        {
            get => _selectedAwayColor;
            set
            {
                _selectedAwayColor = value;
                OnPropertyChanged(nameof(SelectedAwayColor));
            }
        }

        public Color SelectedHomeColor
        {
            get => _selectedHomeColor;
            set
            {
                _selectedHomeColor = value;
                OnPropertyChanged(nameof(SelectedHomeColor));
            }
        }

        public Color SelectedNightColor
        {
            get => _selectedNightColor;
            set
            {
                _selectedNightColor = value;
                OnPropertyChanged(nameof(SelectedNightColor));
            }
        }

        public decimal SelectedAwayTemperature
        {
            get => _selectedAwayTemperature;
            set
            {
                _selectedAwayTemperature = value;
                OnPropertyChanged(nameof(SelectedAwayTemperature));
            }
        }

        public decimal SelectedHomeTemperature
        {
            get => _selectedHomeTemperature;
            set
            {
                _selectedHomeTemperature = value;
                OnPropertyChanged(nameof(SelectedHomeTemperature));
            }
        }

        public decimal SelectedNightTemperature
        {
            get => _selectedNightTemperature;
            set
            {
                _selectedNightTemperature = value;
                OnPropertyChanged(nameof(SelectedNightTemperature));
            }
        }

        public string ButtonImage
        {
            get => _btnImage;
            set
            {
                _btnImage = value;
                OnPropertyChanged(nameof(ButtonImage));
            }
        }

        public string ResetTitle
        {
            get => _resetTitle;
            set
            {
                _resetTitle = value;
                OnPropertyChanged(nameof(ResetTitle));
            }
        }

        /// <summary>
        /// Handles both steps: heating confirms its values and moves on to cooling, while cooling
        /// saves and sends everything.
        /// </summary>
        private void OnNextCommand()
        {
            IsOperationRunning = true;
            // The view is fetched before branching because the cooling branch and its callbacks
            // drive the spinner and the navigation through it.
            cPageMasterTypeContent view = Navigator.View<ResetTemperatureViewModel>(this);

            if (_selectedTemperatureProgram == TemperatureProgramType.Heating)
            {
                // In Fahrenheit mode each screen value is converted back with
                // DataCommon.FahrenheitToCelsius before it is stored. The heating fields are then
                // in Celsius, as the presets require.
                _heatAwayTemperature = _isCelsius ? SelectedAwayTemperature : DataCommon.FahrenheitToCelsius(SelectedAwayTemperature);
                _heatHomeTemperature = _isCelsius ? SelectedHomeTemperature : DataCommon.FahrenheitToCelsius(SelectedHomeTemperature);
                _heatNightTemperature = _isCelsius ? SelectedNightTemperature : DataCommon.FahrenheitToCelsius(SelectedNightTemperature);

                // Switches the bound properties to the cooling values. The converted heating
                // values stay in the _heat fields until the cooling step finishes.
                SetCooling();
            }
            else
            {
                _coolAwayTemperature = _isCelsius ? SelectedAwayTemperature : DataCommon.FahrenheitToCelsius(SelectedAwayTemperature);
                _coolHomeTemperature = _isCelsius ? SelectedHomeTemperature : DataCommon.FahrenheitToCelsius(SelectedHomeTemperature);
                _coolNightTemperature = _isCelsius ? SelectedNightTemperature : DataCommon.FahrenheitToCelsius(SelectedNightTemperature);

                // The local presets are replaced and saved before anything is sent, so they keep
                // the new values even if the gateway call fails.
                TemperatureProvider.Items = GetNewPresets();
                TemperatureProvider.Save();

                view.ShowSpinningOperation(AppResources.OPERATION_IN_PROGRESS); // This action can take a long time to finish

                // The file is read from the path of the stored configuration, or from the fallback
                // that RetrieveConfigurationFromFS returns.
                ThermostatConfigurationProvider configurationContent = RetrieveConfigurationFromFS();
                string fileContent = DependencyService.Get<ISaveAndLoad>().LoadText(configurationContent.ConfigurationPath);

                // The file's full text goes to the gateway under the "thermostat_file_content"
                // key.
                Dictionary<string, string> dicCustomInfo = new Dictionary<string, string>() { { "thermostat_file_content", fileContent } };

                // The success callback stops the spinner and reports a back click so the page is
                // left. The failure callback stops the spinner and shows an error, so the user
                // stays on the cooling step. After the call, the loop below logs one Firebase
                // event for each entry from index 2 to 7 of the new preset list.
                _connectionService.SendMessageToGateway(Gateway.ID, false, "device_configuration/set", enCommandContent.cSET_DEVICE_CONFIGURATION, GatewayInteractionStatus.cServerSendRequest, dicCustomInfo, -1,
                      () => // OK
                      {
                          view.StopSpinningOperation();
                          view.OnFunctionResult(view.lcPagesType, enPageFunctionResult.cBackClick,
                                    null);                 
                      }, (errorCode) => // Nok
                      {
                          view.StopSpinningOperation();
                          // The error code is mapped by Constants.nackDescriFromCode, and the name
                          // of the result is used as the resource key for the message.
                          view.ShowError(AppResources.ResourceManager.GetString(Constants.nackDescriFromCode(errorCode).ToString()), 2000);
                      });

                // Firebase event
                for (int i = 2; i < 8; i++)
                    _customApp.FirebaseLogEvent(enFirebaseEvents.TemperatureSetConfirmed, TemperatureProvider.Items[i].Temp.ToString(), "");
            }

            // Runs after both branches and passes 1000 to clear IsOperationRunning, which enables
            // NextCommand again.
            SetToFalseIsOperationRunning(1000);
        }

        /// <summary>
        /// Builds the presets in a fixed order: heating Protection, Day, Night, Away, then cooling
        /// in the same order. All are tagged Celsius. The Firebase loop in OnNextCommand picks
        /// entries by their index in this list. Home values go into the Day entries.
        /// </summary>
        private List<TemperaturePresetEntry> GetNewPresets()
        {
            return new List<TemperaturePresetEntry>
            {
                new TemperaturePresetEntry
                {
                    ID = TemperaturePresetType.Protection,
                    Function = "heating",
                    Temp = _heatProtectionTemperature,
                    Unit = DefaultValues.Celsius
                },
                new TemperaturePresetEntry
                {
                    ID = TemperaturePresetType.Day,
                    Function = "heating",
                    Temp = _heatHomeTemperature,
                    Unit = DefaultValues.Celsius
                },
                new TemperaturePresetEntry
                {
                    ID = TemperaturePresetType.Night,
                    Function = "heating",
                    Temp = _heatNightTemperature,
                    Unit = DefaultValues.Celsius
                },
                new TemperaturePresetEntry
                {
                    ID = TemperaturePresetType.Away,
                    Function = "heating",
                    Temp = _heatAwayTemperature,
                    Unit = DefaultValues.Celsius
                },
                new TemperaturePresetEntry
                {
                    ID = TemperaturePresetType.Protection,
                    Function = "cooling",
                    Temp = _coolProtectionTemperature,
                    Unit = DefaultValues.Celsius
                },
                new TemperaturePresetEntry
                {
                    ID = TemperaturePresetType.Day,
                    Function = "cooling",
                    Temp = _coolHomeTemperature,
                    Unit = DefaultValues.Celsius
                },
                new TemperaturePresetEntry
                {
                    ID = TemperaturePresetType.Night,
                    Function = "cooling",
                    Temp = _coolNightTemperature,
                    Unit = DefaultValues.Celsius
                },
                new TemperaturePresetEntry
                {
                    ID = TemperaturePresetType.Away,
                    Function = "cooling",
                    Temp = _coolAwayTemperature,
                    Unit = DefaultValues.Celsius
                }
            };
        }

        /// <summary>
        /// Starts the heating step. It reads the scale, fills the heating pickers, reloads all
        /// stored temperatures and shows the heating values.
        /// </summary>
        private void SetHeating()
        {
            // Set the current settings for the temperature scale based on the current ID
            ThermostatConfigurationProvider temperatureScaleProvider =
               new ThermostatConfigurationProvider(cAppDataLogin.Instance.User, cAppData.Instance.PlantID, cAppData.Instance.GatewayID);
            // The scale comes from the plant and gateway in cAppData, not from Gateway. It decides
            // both the picker values and every conversion that follows.
            _isCelsius = temperatureScaleProvider.IsCelsius;

            _selectedTemperatureProgram = TemperatureProgramType.Heating;
            ButtonImage = "img_07.png";
            ResetTitle = AppResources.TITLE_RESET_HEATING_TEMPERATURE;

            // Passing true asks GenerateTemperatureValues for the heating range. SetCooling passes
            // false for cooling.
            HeatingHomeTemperatureItems = DataCommon.CreateTemperatureCollection(DataCommon.GenerateTemperatureValues(TemperatureProvider, true, _isCelsius));
            HeatingAwayTemperatureItems = DataCommon.CreateTemperatureCollection(DataCommon.GenerateTemperatureValues(TemperatureProvider, true, _isCelsius));
            HeatingNightTemperatureItems = DataCommon.CreateTemperatureCollection(DataCommon.GenerateTemperatureValues(TemperatureProvider, true, _isCelsius));

            // Reloads both heating and cooling fields, so SetCooling later shows stored cooling
            // values without reading them again. This must run before SetTemperatureScreenValues,
            // which copies from these fields.
            LoadTemperatureValues(_isCelsius);
            SetTemperatureScreenValues();
            SetColors();
        }

        /// <summary>
        /// Moves to the cooling step. It does not reload from the provider and uses the _cool
        /// values that SetHeating loaded, which are already in the display scale.
        /// </summary>
        private void SetCooling()
        {
            _selectedTemperatureProgram = TemperatureProgramType.Cooling;
            ButtonImage = "img_04.png";
            ResetTitle = AppResources.TITLE_RESET_COOLING_TEMPERATURE;

            CoolingHomeTemperatureItems = DataCommon.CreateTemperatureCollection(DataCommon.GenerateTemperatureValues(TemperatureProvider, false, _isCelsius));
            CoolingAwayTemperatureItems = DataCommon.CreateTemperatureCollection(DataCommon.GenerateTemperatureValues(TemperatureProvider, false, _isCelsius));
            CoolingNightTemperatureItems = DataCommon.CreateTemperatureCollection(DataCommon.GenerateTemperatureValues(TemperatureProvider, false, _isCelsius));

            SetTemperatureScreenValues();
            SetColors();
        }

        /// <summary>
        /// Reads every preset from TemperatureProvider, with true for heating and false for
        /// cooling. It converts Home, Night and Away to Fahrenheit when isCelsius is false.
        /// </summary>
        private void LoadTemperatureValues(bool isCelsius)
        {
            _heatHomeTemperature = TemperatureProvider.GetTemp(TemperaturePresetType.Day, true);
            _heatHomeTemperature = isCelsius ? _heatHomeTemperature : DataCommon.CelsiusToFahrenheit(_heatHomeTemperature);
            _heatNightTemperature = TemperatureProvider.GetTemp(TemperaturePresetType.Night, true);
            _heatNightTemperature = isCelsius ? _heatNightTemperature : DataCommon.CelsiusToFahrenheit(_heatNightTemperature);
            _heatAwayTemperature = TemperatureProvider.GetTemp(TemperaturePresetType.Away, true);
            _heatAwayTemperature = isCelsius ? _heatAwayTemperature : DataCommon.CelsiusToFahrenheit(_heatAwayTemperature);
            // Protection is read but not converted, so it keeps the unit it was read in and goes
            // back into GetNewPresets unchanged.
            _heatProtectionTemperature = TemperatureProvider.GetTemp(TemperaturePresetType.Protection, true);

            _coolHomeTemperature = TemperatureProvider.GetTemp(TemperaturePresetType.Day, false);
            _coolHomeTemperature = isCelsius ? _coolHomeTemperature : DataCommon.CelsiusToFahrenheit(_coolHomeTemperature);
            _coolNightTemperature = TemperatureProvider.GetTemp(TemperaturePresetType.Night, false);
            _coolNightTemperature = isCelsius ? _coolNightTemperature : DataCommon.CelsiusToFahrenheit(_coolNightTemperature);
            _coolAwayTemperature = TemperatureProvider.GetTemp(TemperaturePresetType.Away, false);
            _coolAwayTemperature = isCelsius ? _coolAwayTemperature : DataCommon.CelsiusToFahrenheit(_coolAwayTemperature);
            _coolProtectionTemperature = TemperatureProvider.GetTemp(TemperaturePresetType.Protection, false);
        }

        /// <summary>
        /// Copies the active step's values to the bound properties, rounded to one decimal.
        /// Math.Round on a decimal rounds midpoints to even, so 20.45 shows as 20.4 and 20.55 shows
        /// as 20.6.
        /// </summary>
        private void SetTemperatureScreenValues()
        {
            if (_selectedTemperatureProgram == TemperatureProgramType.Heating)
            {
                SelectedHomeTemperature = Math.Round(_heatHomeTemperature, 1);
                SelectedNightTemperature = Math.Round(_heatNightTemperature, 1);
                SelectedAwayTemperature = Math.Round(_heatAwayTemperature, 1);
            }
            else
            {
                SelectedHomeTemperature = Math.Round(_coolHomeTemperature, 1);
                SelectedNightTemperature = Math.Round(_coolNightTemperature, 1);
                SelectedAwayTemperature = Math.Round(_coolAwayTemperature, 1);
            }
        }

        /// <summary>
        /// Every step other than cooling gets the heating palette.
        /// </summary>
        private void SetColors()
        {
            if (_selectedTemperatureProgram == TemperatureProgramType.Cooling)
            {
                SelectedAwayColor = ThermoColor.CoolFuoriCasa;
                SelectedHomeColor = ThermoColor.CoolGiorno;
                SelectedNightColor = ThermoColor.CoolNotte;
            }
            else
            {
                SelectedAwayColor = ThermoColor.HeatFuoriCasa;
                SelectedHomeColor = ThermoColor.HeatGiorno;
                SelectedNightColor = ThermoColor.HeatNotte;
            }
        }

        /// <summary>
        ///     Retrieve the the class ThermostatConfigurationProvider from the FS
        /// </summary>
        /// <returns>A ThermostatConfigurationProvider on the FS</returns>
        protected ThermostatConfigurationProvider RetrieveConfigurationFromFS()
        {
            // Uses the plant and gateway of Gateway, so SetData must have run.
            ThermostatConfigurationProvider configurationProvider =
                new ThermostatConfigurationProvider(cAppDataLogin.Instance.User, Gateway.PlantID, Gateway.ID);

            if (!configurationProvider.LoadedFromFile)
            {
                // If no file was loaded for this gateway, it falls back to the provider built with
                // -1 for both plant and gateway.
                configurationProvider = new ThermostatConfigurationProvider(cAppDataLogin.Instance.User, -1, -1);
            }

            return configurationProvider;
        }

        /// <summary>
        ///     Sets all the current data as a device chose
        /// </summary>
        /// <param name="gateway">Gateway that was chosen</param>
        public void SetData(GWsInfo gateway)
        {
            // Must be called before the page is shown. OnShowEvent reads TemperatureProvider, and
            // the send reads Gateway.
            Gateway = gateway;
            // Load temperature
            ThermostatConfigurationProvider temperatureScaleProvider =
                new ThermostatConfigurationProvider(cAppDataLogin.Instance.User, cAppData.Instance.PlantID, Gateway.ID);
            // The presets provider wraps the configuration for this user, the plant in cAppData
            // and the chosen gateway.
            TemperatureProvider = new TemperaturePresetProvider(temperatureScaleProvider);
        }
    }
}
