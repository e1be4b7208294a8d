/*
 * Backs a thermostat backlight settings page by loading the stored stand-by brightness and
 * touch-lock settings into bindable properties and sending the user's choices back as a save
 * request on OK. OnShowEvent builds a configuration provider for the current user, plant and
 * gateway, then copies its values in through UpdateValuesFromConfiguration, which
 * RestoreFromBackup also uses. Brightness is stored as "STAND_BY_BRIGHTNESS_" plus a suffix:
 * GetSelectedMode and GetSelectedValue parse that form into a mode string and slider value, and
 * GetBrightness rebuilds it. Choosing the custom mode shows the slider, whose value becomes the
 * numeric suffix.
 */
namespace Galsarel.App.LibPages
{
    using Galsarel.App.Common;
    using Galsarel.App.LibPages.Localization;
    using Galsarel.App.LibPages.Navigation;
    using Galsarel.App.LibPages.XmlStoreData;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows.Input;
    using Xamarin.Forms;

    public class SettingsBacklightViewModel : ViewModel.ViewModelBase
    {
        private bool _thermostatBacklightSliderVisible = false;
        private bool _lockTouchIsEnabled = false;

        private string _selectedBacklightMode;

        /// <summary>
        /// Slider level used only in custom mode; it becomes the numeric suffix of the saved
        /// brightness string.
        /// </summary>
        private int _thermostatBacklightValue = 1;

        public SettingsBacklightViewModel(INavigator navigator)
        {
            this.Navigator = navigator;
            this.OkCommand = new Command(OnOkCommand);
        }

        protected override void OnShowEvent()
        {
            ThermostatConfigurationProvider configuration = new ThermostatConfigurationProvider(cAppDataLogin.Instance.User, cAppData.Instance.PlantID, cAppData.Instance.GatewayID);
            // Reset before loading so a level from an earlier showing does not linger when the
            // stored mode is not custom or no file was loaded.
            this.ThermostatBacklightValue = 1;
            this.UpdateValuesFromConfiguration(configuration);
            base.OnShowEvent();
        }

        public ICommand OkCommand { get; set; }

        /// <summary>
        /// Gets or sets the Thermostat backlight value.
        /// </summary>
        public int ThermostatBacklightValue
        {
            get
            {
                return this._thermostatBacklightValue;
            }
            set
            {
                // Unlike the other setters here, change notification is raised only when the value
                // actually differs.
                if (this._thermostatBacklightValue != value)
                {
                    this._thermostatBacklightValue = value;
                    this.OnPropertyChanged("ThermostatBacklightValue");
                }
            }
        }

        public bool ThermostatBacklightSliderVisible
        {
            get
            {
                return this._thermostatBacklightSliderVisible;
            }
            set
            {
                this._thermostatBacklightSliderVisible = value;
                this.OnPropertyChanged("ThermostatBacklightSliderVisible");
            }
        }

        public bool LockTouchIsEnabled
        {
            get
            {
                return this._lockTouchIsEnabled;
            }
            set
            {
                this._lockTouchIsEnabled = value;
                this.OnPropertyChanged("LockTouchIsEnabled");
            }
        }

        /// <summary>
        /// Gets or sets the selected backlight mode.
        /// </summary>
        public string SelectedBacklightMode
        {
            get
            {
                return this._selectedBacklightMode;
            }
            set
            {
                _selectedBacklightMode = value;
                OnPropertyChanged("SelectedBacklightMode");
                // Slider visibility is derived from the mode on every set, so it shows exactly
                // when the custom display string is selected.
                this.ThermostatBacklightSliderVisible = this._selectedBacklightMode == AppResources.BACKLIGHT_LEVEL_CUSTOM;
            }
        }

        /// <summary>
        /// Gets the list containing all possible backlight modes.
        /// </summary>
        public ObservableCollection<string> BacklightModes
        {
            get
            {
                // A new collection is built on every get, so a binding that reads this twice gets
                // two separate instances.
                return new System.Collections.ObjectModel.ObservableCollection<string>
                {
                    AppResources.BACKLIGHT_LEVEL_OFF,
                    AppResources.BACKLIGHT_LEVEL_AUTOMATIC_WITH_OFF,
                    AppResources.BACKLIGHT_LEVEL_AUTOMATIC_WITHOUT_OFF,
                    AppResources.BACKLIGHT_LEVEL_CUSTOM
                };
            }
        }

        private void OnOkCommand()
        {
            // If the navigator's view is not a cPageMasterTypeContent, the command does nothing.
            var page = this.Navigator.View<SettingsBacklightViewModel>(this) as cPageMasterTypeContent;

            // IsOperationRunning blocks repeated taps; SetToFalseIsOperationRunning clears it
            // again after OperationDelay.
            if (!this.IsOperationRunning && page != null)
            {
                this.IsOperationRunning = true;
                Dictionary<string, object> param = new Dictionary<string, object>()
                {
                    { cGlobalConst.lccBrightnessLevel,  this.GetBrightness() },
                    { cGlobalConst.lccLockTouchInterface,LockTouchIsEnabled ? "ON" : "OFF" }
                };
                // The logged value drops the prefix, so "STAND_BY_BRIGHTNESS_OFF" logs "OFF" and
                // custom level 5 logs "5".
                DependencyService.Get<Common.CustomApp.ICustomApp>().FirebaseLogEvent(enFirebaseEvents.evConfigurationDisplay, this.GetBrightness().Replace("STAND_BY_BRIGHTNESS_", ""), "");
                DependencyService.Get<Common.CustomApp.ICustomApp>().FirebaseLogEvent(enFirebaseEvents.evConfigurationLockTouchInterface, LockTouchIsEnabled.ToString(), "");
                page.OnActRequest(page.lcPagesType, enPageRequestType.pgrtSaveBacklightMode, param);

                this.SetToFalseIsOperationRunning(OperationDelay);
            }
        }

        private string GetBrightness()
        {
            if (this.SelectedBacklightMode == AppResources.BACKLIGHT_LEVEL_OFF)
            {
                return "STAND_BY_BRIGHTNESS_OFF";
            }

            if (this.SelectedBacklightMode == AppResources.BACKLIGHT_LEVEL_AUTOMATIC_WITH_OFF)
            {
                return "STAND_BY_BRIGHTNESS_AUTOMATIC_WITH_OFF";
            }

            if (this.SelectedBacklightMode == AppResources.BACKLIGHT_LEVEL_AUTOMATIC_WITHOUT_OFF)
            {
                return "STAND_BY_BRIGHTNESS_AUTOMATIC_WITHOUT_OFF";
            }

            // Every other mode, including custom or no selection, falls through to the numeric
            // form, e.g. level 3 gives "STAND_BY_BRIGHTNESS_3".
            return "STAND_BY_BRIGHTNESS_" + this.ThermostatBacklightValue;
        }

        /// <summary>
        /// Restore the page from a backup 
        /// </summary>
        /// <param name="backupConfiguration"></param>
        public void RestoreFromBackup(ThermostatConfigurationProvider backupConfiguration)
        {
            this.UpdateValuesFromConfiguration(backupConfiguration);
        }

        private void UpdateValuesFromConfiguration(ThermostatConfigurationProvider configuration)
        {
            // When the configuration was not loaded from a file, all properties keep their current
            // values.
            if (configuration.LoadedFromFile)
            {
                this.SelectedBacklightMode = SettingsBacklightViewModel.GetSelectedMode(configuration);
                if (this.SelectedBacklightMode == AppResources.BACKLIGHT_LEVEL_CUSTOM)
                {
                    // Non-custom modes leave the slider level as it was.
                    this.ThermostatBacklightValue = SettingsBacklightViewModel.GetSelectedValue(configuration);
                }

                this.LockTouchIsEnabled = configuration.Key_user_interface_enable == "ON";
            }
        }

        private static int GetSelectedValue(ThermostatConfigurationProvider configuration)
        {
            // The prefix is stripped and the rest parsed, e.g. "STAND_BY_BRIGHTNESS_7" gives 7; a
            // suffix that is not an integer makes TryParse yield 0, which is returned.
            int.TryParse(configuration.Stand_by_brightness.Replace("STAND_BY_BRIGHTNESS_", string.Empty), out var value);
            return value;
        }

        private static string GetSelectedMode(ThermostatConfigurationProvider configuration)
        {
            switch (configuration.Stand_by_brightness)
            {
                case "STAND_BY_BRIGHTNESS_OFF":
                    return AppResources.BACKLIGHT_LEVEL_OFF;
                case "STAND_BY_BRIGHTNESS_AUTOMATIC_WITH_OFF":
                    return AppResources.BACKLIGHT_LEVEL_AUTOMATIC_WITH_OFF;
                case "STAND_BY_BRIGHTNESS_AUTOMATIC_WITHOUT_OFF":
                    return AppResources.BACKLIGHT_LEVEL_AUTOMATIC_WITHOUT_OFF;
                // Any unrecognized string, such as a numeric level, is treated as custom.
                default:
                    return AppResources.BACKLIGHT_LEVEL_CUSTOM;
            }
        }
    }

}
