/*
 * Backs the location services settings page for the current plant. It holds the on/off switch, the
 * distance threshold, the plant address with its coordinates, and the list of geolocated devices.
 * User edits are pushed to the REST backend through cClientREST. When a push fails, the values are
 * restored from backup fields that record the last confirmed state. IsUser separates user edits
 * from values the code sets itself, so the code's own assignments don't mark the page as changed.
 * Most commands refuse to start while IsOperationRunning is true and clear it again after a delay.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using CheckConnectivity;
using Galsarel.App.Common;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Navigation;
using Galsarel.App.LibPages.ViewModel;
using RESTsrv.Client;
using Xamarin.Forms;
using Galsarel.App.Common.CustomApp;
using Galsarel.App.Common.Helpers;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.Commons.Controls.PopUps;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.LibPages.XmlStoreData;

namespace Galsarel.App.LibPages
{
    /// <summary>
    /// Page state and commands for one plant. Most handlers follow the same steps: check
    /// connectivity, show a spinner, call a REST helper, then update or restore the backups
    /// depending on the returned code.
    /// </summary>
    public class SettingsLocationServicesViewModel : ViewModelBase
    {
        #region Properties

        /// <summary>
        /// Clones of the devices as last loaded or last confirmed by the server. Handlers compare a
        /// bound item against its clone to tell whether anything really changed, and copy a field
        /// back from the clone to revert a failed edit. The field is readonly, so it is only
        /// cleared and refilled, never replaced.
        /// </summary>
        readonly ObservableCollection<DeviceListViewItem> _devicesBackup = new ObservableCollection<DeviceListViewItem>();

        const string ClassName = "SettingsLocationServicesViewModel";
        /// <summary>
        /// Set by the LocationAddress setter when IsUser is true. OnEditLocationCommand reads it to
        /// decide whether the new address must be geocoded before pushing.
        /// </summary>
        bool _mustCheckAddress;
        /// <summary>
        /// Cast to cClientREST.enLogging in InitClientRest to set the logging level of clients
        /// created after a re-login.
        /// </summary>
        cLogger.enLoggingType _LoggingLevel = cLogger.enLoggingType.Disco;

        /// <summary>
        /// Resolved lazily from DependencyService on the first call to RESTLocationIsEnabledSet,
        /// then reused.
        /// </summary>
        IRetryBlock _retryBlock;


        public ICommand DeleteDeviceCommand { get; set; }
        public ICommand DeviceEnableToggleCommand { get; set; }

        public ICommand EditLocationCommand { get; set; }
        public ICommand ConfirmEditCommand { get; set; }
        public ICommand EditDistanceCommand { get; set; }

        public ICommand LocationStateChangedCommand { get; set; }
        public ICommand CheckGeolocationConsentCommand { get; set; }
        private string _thermostatHouseName = string.Empty;

        public string ThermostatHouseName
        {
            get => _thermostatHouseName;
            set
            {
                _thermostatHouseName = value;
                OnPropertyChanged("ThermostatHouseName");
            }
        }

        string _editButtonName = AppResources.EDIT_LOCATION;

        public string EditButtonName
        {
            get => _editButtonName;
            set
            {
                _editButtonName = value;
                OnPropertyChanged("EditButtonName");
            }
        }

        string _editButtonImage = "program_edit.png";

        public string EditButtonImage
        {
            get => _editButtonImage;
            set
            {
                _editButtonImage = value;
                OnPropertyChanged("EditButtonImage");
            }
        }

        string _locationAddress = String.Empty;

        /// <summary>
        /// Plain assignments to this property count as user edits only while IsUser is true.
        /// SetValuesNoUser clears IsUser first, so its assignments don't request a geocode.
        /// </summary>
        public string LocationAddress
        {
            get => _locationAddress;
            set
            {
                _locationAddress = value;
                OnPropertyChanged("LocationAddress");
                if (IsUser)
                {
                    _mustCheckAddress = true;

                }
            }
        }

        string _editLocationName = String.Empty;


        public string EditLocationName
        {
            get => _editLocationName;
            set
            {
                _editLocationName = value;
                OnPropertyChanged("EditLocationName");
            }
        }

        readonly CheckConnectivity.cCheckConnectivity _checkConnectivity;
        bool _locationIsEnabled;

        /// <summary>
        /// The equality guard means bindings that write back the same value cause no side effects.
        /// A real change enables or disables device controls through SetDeviceState, using consent
        /// (UserCanEdit) as well. It also refreshes the two combined flags that depend on this
        /// value.
        /// </summary>
        public bool LocationIsEnabled
        {
            get => _locationIsEnabled;
            set
            {
                if (_locationIsEnabled.Equals(value))
                    return;

                _locationIsEnabled = value;
                Navigator.View<SettingsLocationServicesViewModel>(this);
                SetDeviceState(value && UserCanEdit);
                OnPropertyChanged("LocationIsEnabled");
                OnPropertyChanged("ChangedAndLocationEnabled");
                OnPropertyChanged("LocationIsEnabledAndIsConsent");
            }
        }

        bool _isInEditNameMode;

        public bool IsInEditNameMode
        {
            get => _isInEditNameMode;
            set
            {
                _isInEditNameMode = value;
                OnPropertyChanged("IsInEditNameMode");
            }
        }

        int _distanceSliderValue = 1;

        /// <summary>
        /// Only a change made while IsUser is true sets Changed. That lets
        /// ChangedAndLocationEnabled show the distance confirm control after a user drag, but not
        /// after SetValuesNoUser loads a stored threshold.
        /// </summary>
        public int DistanceSliderValue
        {
            get => _distanceSliderValue;
            set
            {
                if (_distanceSliderValue != value)
                {
                    _distanceSliderValue = value;
                    OnPropertyChanged("DistanceSliderValue");


                    if (IsUser)
                    {
                        Changed = true;
                    }
                }
            }
        }

        bool _changed;

        /// <summary>
        /// Raises ChangedAndLocationEnabled as well, because that property is computed from this
        /// field.
        /// </summary>
        public bool Changed
        {
            get => _changed;

            set
            {
                _changed = value;
                OnPropertyChanged("Changed");
                OnPropertyChanged("ChangedAndLocationEnabled");
            }
        }

        /// <summary>
        /// False only while SetValuesNoUser is assigning values. OnShowEvent and the end of
        /// SetValuesNoUser set it back to true.
        /// </summary>
        public bool IsUser { get; set; }

        bool _userCanEdit;

        /// <summary>
        /// An assignment made while another operation runs is dropped without effect. Otherwise the
        /// setter takes the operation flag itself and releases it after OperationDelay. So a quick
        /// second assignment within that delay is also ignored.
        /// </summary>
        public bool UserCanEdit
        {
            get => _userCanEdit;
            set
            {
                if (IsOperationRunning)
                    return;

                IsOperationRunning = true;
                _userCanEdit = value;
                SetDeviceState(value && LocationIsEnabled);
                OnPropertyChanged("UserCanEdit");
                OnPropertyChanged("ChangedAndLocationEnabled");
                OnPropertyChanged("LocationIsEnabledAndIsConsent");
                SetToFalseIsOperationRunning(OperationDelay);
            }
        }

        /// <summary>
        /// True only when there is an unsaved slider change and location services are on.
        /// </summary>
        public bool ChangedAndLocationEnabled
        {
            get
            {
                return _changed && _locationIsEnabled;
            }
        }

        /// <summary>
        /// True when location services are on and UserCanEdit is true. LocationIsEnabled and
        /// UserCanEdit both raise it when they change.
        /// </summary>
        public bool LocationIsEnabledAndIsConsent
        {
            get
            {
                return _locationIsEnabled && _userCanEdit;
            }
        }

        public bool SkipUserGeolocationConsentPrompt { get; set; }

        ObservableCollection<DeviceListViewItem> _devices;

        /// <summary>
        /// The setter rewrites device names in place. When the last hyphen-separated part is
        /// exactly 32 characters long, that part is dropped and the rest is joined with spaces.
        /// Example: "Kitchen-Tablet-" followed by 32 characters becomes "Kitchen Tablet".
        /// "Kitchen-Tablet" keeps its name because its last part is 6 characters long. Items with a
        /// null name are skipped. A failure on one item is logged and the loop moves on to the
        /// next.
        /// </summary>
        public ObservableCollection<DeviceListViewItem> Devices
        {
            get => _devices;

            set
            {
                _devices = value;

                foreach (var d in _devices)
                {
                    try
                    {
                        // Split with no hyphen returns a single element, so the length check below
                        // leaves such names untouched.
                        var splitDeviceName = d.Name?.Split('-');
                        if (splitDeviceName is null) continue;
                        var strLengthSplitDeviceName = splitDeviceName.Length;
                        if (strLengthSplitDeviceName > 1 &&
                            splitDeviceName[strLengthSplitDeviceName - 1].Length == 32)
                        {
                            d.Name = string.Empty;
                            // Joins every part except the last one. The first part starts the
                            // name, and each further part is added after a space.
                            for (var i = 0; i < strLengthSplitDeviceName - 1; i++)
                            {
                                if (i == 0)
                                {
                                    d.Name = splitDeviceName[i];
                                }
                                else
                                {
                                    d.Name = $"{d.Name} {splitDeviceName[i]}";
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        TraceIt(ClassName, "ObservableCollection<DeviceListViewItem>", "Exception occurred while set name for device ", cLogger.enLoggingType.Error, ex);
                    }
                }

                OnPropertyChanged("Devices");
            }
        }

        #endregion
        #region Constructor

        /// <summary>
        /// Each command casts its parameter to DeviceListViewItem or ignores it, then awaits the
        /// matching handler.
        /// </summary>
        public SettingsLocationServicesViewModel(INavigator navigator)
        {
            Navigator = navigator;
            _checkConnectivity = DependencyService.Get<cCheckConnectivity>();
            DeleteDeviceCommand = new Command(async o => await OnDeleteDeviceCommand((DeviceListViewItem)o));
            DeviceEnableToggleCommand = new Command(async o => await OnDeviceEnableDisableToggleCommand((DeviceListViewItem)o));
            ConfirmEditCommand = new Command(async o => await OnConfirmEditCommand((DeviceListViewItem)o));
            EditLocationCommand = new Command(async () => await OnEditLocationCommand());
            EditDistanceCommand = new Command(async () => await OnEditDistanceCommand());
            LocationStateChangedCommand = new Command(async () => await OnLocationStateChangedCommand());
            // This command can run only while UserCanEdit is false.
            CheckGeolocationConsentCommand = new Command(async o => await OnCheckGeolocationConsentCommand(), o => !UserCanEdit);
        }

        #endregion

        #region Commands

        /// <summary>
        /// Called when User tap on "change state" of location services.
        /// <remarks>Method that is called if user changed state of location services for specific plant.
        /// Can be called from UI (user tap on SwitchButtonLocationIsEnabled) or setting Xamarin.Forms binding.
        /// </remarks>
        /// </summary>
        async Task OnLocationStateChangedCommand()
        {
            // Handles a change of the location switch. Without consent, and unless the prompt is
            // to be skipped, the view is asked to show the consent popup. The parameter tells the
            // popup that it came from the switch. Otherwise the new state is pushed at once.
            var view = Navigator.View<SettingsLocationServicesViewModel>(this);

            if (!UserCanEdit && !SkipUserGeolocationConsentPrompt)
            {
                var parameters = new Dictionary<string, object>
                {
                    {"locationServiceToggleInteraction", true}
                };
                view?.OnActRequest(view.lcPagesType, enPageRequestType.ShowGeoConsentPopup, parameters);
            }
            else
            {
                // SkipUserGeolocationConsentPrompt works once: it is cleared here, so the next
                // switch change without consent asks again.
                SkipUserGeolocationConsentPrompt = false;
                await UpdatePlantGeolocalization();
            }
        }

        /// <summary>
        /// Called when user press EDIT or OK button on UI
        /// </summary>
        async Task OnEditLocationCommand()
        {

            // The same button enters and leaves edit mode. Entering copies the current address
            // into the edit field and turns the button into OK. Leaving validates the edited
            // address, geocodes it if needed, pushes it and saves it.
            IsInEditNameMode = !IsInEditNameMode;

            if (IsInEditNameMode)
            {
                EditLocationName = LocationAddress;
                EditButtonName = AppResources.OK;
                EditButtonImage = "img_04.png";
            }
            else if (!IsOperationRunning)
            {
                IsOperationRunning = true;

                var view = Navigator.View<SettingsLocationServicesViewModel>(this);

                if (!await CheckInternetConnection())
                {
                    EditButtonName = AppResources.EDIT_LOCATION;
                    EditButtonImage = "program_edit.png";
                    SetToFalseIsOperationRunning(1000);
                    return;
                }

                var mustUpdatePlantGeolocation = false;

                // Clearing an address that existed is refused while location services are on. With
                // services off, an empty address goes through, and CheckUserAddress then treats it
                // as a request to remove the coordinates.
                if (LocationIsEnabled &&
                     !string.IsNullOrEmpty(LocationAddress) &&
                     string.IsNullOrEmpty(EditLocationName))
                {
                    view.ShowError(AppResources.EMPTY_ADDRESS_ERROR, 4000);
                }
                else
                {
                    await view.ShowSpinningOperationAsync(AppResources.OPERATION_IN_PROGRESS);

                    // IsUser is true here, so this assignment sets _mustCheckAddress and the new
                    // address is geocoded next.
                    LocationAddress = EditLocationName;

                    if (_mustCheckAddress)
                    {
                        // On success CheckUserAddress may replace LocationAddress with the
                        // geocoded display address and update _latitude and _longitude.
                        // GetPushDataAddressConfirmed reads both afterwards. On failure it returns
                        // false, nothing is pushed, and the address is restored from its backup.
                        mustUpdatePlantGeolocation = await CheckUserAddress(EditLocationName);
                    }

                    if (mustUpdatePlantGeolocation)
                    {
                        await UserUpdatedPlantGeolocalization(view, GetPushDataAddressConfirmed());
                    }

                    // Runs whether or not a push happened. It writes the current coordinates and
                    // address into the local plant info and XML store, unless the threshold or the
                    // coordinates fail its checks.
                    SaveDataAddressConfirmed();
                    await view.StopSpinningOperationAsync();
                }

                SetToFalseIsOperationRunning(1000);
                EditButtonName = AppResources.EDIT_LOCATION;
                EditButtonImage = "program_edit.png";
            }
        }

        /// <summary>
        /// Called when user want to change Distance Slider value
        /// </summary>
        async Task OnEditDistanceCommand()
        {
            // Pushes the current slider value as the plant threshold. When there is no connection
            // or no view, only the operation flag is released.
            if (!IsOperationRunning)
            {
                IsOperationRunning = true;

                var isInternetConnection = await CheckInternetConnection();
                var view = Navigator.View<SettingsLocationServicesViewModel>(this);

                if (isInternetConnection && view != null)
                {
                    await view.ShowSpinningOperationAsync(AppResources.OPERATION_IN_PROGRESS);
                    await UserUpdatedPlantGeolocalization(view, GetPushDataSliderValueConfirmed());
                    // Clears Changed so the confirm control hides, whatever the push result was.
                    Changed = false;
                    await view.StopSpinningOperationAsync();
                }

                SetToFalseIsOperationRunning(1000);
            }
        }

        #endregion

        #region Command Handler

        /// <summary>
        /// Pushes the current on/off state. Apart from OnLocationStateChangedCommand it can be
        /// called from outside, for example after consent is given. Afterwards the plant list is
        /// flagged for a location refresh, and the app data is saved.
        /// </summary>
        public async Task UpdatePlantGeolocalization()
        {
            var view = Navigator.View<SettingsLocationServicesViewModel>(this);

            if (view != null)
            {
                await view.ShowSpinningOperationAsync(AppResources.OPERATION_IN_PROGRESS);
                await UserUpdatedPlantGeolocalization(view, GetPushDataLocationServicesStateChanged());
                await view.StopSpinningOperationAsync();
                cAppData.Instance.PlantListLocTBupdate = true;
                cAppData.SaveAppData(cAppData.Instance);
            }
        }

        /// <summary>
        /// Loads values without counting them as user edits. Every argument that isn't null is
        /// assigned and also stored as the new backup, which later failures restore. Coordinates
        /// are set only when the current plant is found in PlantGatewaysInfo. A null latitude or
        /// longitude is then taken from that plant info. IsUser is always true when the method
        /// returns, even if it was false before the call.
        /// </summary>
        public void SetValuesNoUser(object locationIsEnabled = null, object plantName = null, object distanceSliderValue = null, object locationAddress = null, object devices = null, object latitude = null, object longitude = null)
        {
            IsUser = false;

            if (locationIsEnabled != null)
            {
                // The LocationIsEnabled setter still runs its device-state side effects for this
                // assignment.
                LocationIsEnabled = (bool)locationIsEnabled;
                _plocationIsEnabledBackup = LocationIsEnabled;
            }

            if (plantName != null)
            {
                ThermostatHouseName = (string)plantName;
            }

            if (distanceSliderValue != null)
            {
                DistanceSliderValue = (int)distanceSliderValue;
                _pDistanceSliderValueBackup = DistanceSliderValue;
            }

            if (locationAddress != null)
            {
                LocationAddress = (string)locationAddress;
                _pLocationAddressBackup = LocationAddress;
            }

            if (devices != null)
            {

                // The new collection holds the same item objects as the argument, so the name
                // trimming in the Devices setter also changes the caller's items.
                Devices = new ObservableCollection<DeviceListViewItem>((ObservableCollection<DeviceListViewItem>)devices);
                _devicesBackup.Clear();

                // Each backup is a separate clone, so later edits to a bound item can be compared
                // against it and reverted from it.
                foreach (var dev in Devices)
                {
                    _devicesBackup.Add(dev.Clone());
                }
            }
            var plantInfo = cAppData.Instance.PlantGatewaysInfo?.Find(plant => plant.ID == cAppData.Instance.PlantID);

            if (plantInfo != null)
            {
                if (latitude is null)
                {
                    _latitude = plantInfo.Lat;
                }
                else
                {
                    _latitude = (double)latitude;
                }

                if (longitude is null)
                {
                    _longitude = plantInfo.Lng;
                }
                else
                {
                    _longitude = (double)longitude;
                }
            }

            IsUser = true;
        }

        #endregion
        #region Override

        /// <summary>
        /// IsUser is set only after base.OnShowEvent has run. Changed is cleared so a page shown
        /// again starts with no unsaved slider change.
        /// </summary>
        protected override void OnShowEvent()
        {
            ThermostatHouseName = cAppData.Instance.House_Name;
            base.OnShowEvent();

            IsUser = true;
            Changed = false;
        }

        /// <summary>
        /// Leaving the page ends address edit mode and resets the button image.
        /// </summary>
        protected override void OnDissapearing()
        {
            base.OnDissapearing();

            Changed = false;
            IsInEditNameMode = false;
            EditButtonImage = "program_edit.png";
        }

        #endregion

        #region private

        #region Helpers

        /// <summary>
        /// Delete is enabled for every device when isEnable is true. Control is enabled only for
        /// devices where IsCurrentUserLogged is also true. Disabling also takes every row out of
        /// edit mode.
        /// </summary>
        void SetDeviceState(bool isEnable)
        {
            if (Devices != null)
            {
                foreach (var device in Devices)
                {
                    device.IsControlEnabled = isEnable && device.IsCurrentUserLogged;
                    device.IsDeleteEnabled = isEnable;

                    if (!isEnable)
                        device.IsInEditMode = false;
                }
            }
        }

        /// <summary>
        /// Stores the confirmed address and coordinates locally. A threshold below 1 shows an error
        /// and stores nothing.
        /// </summary>
        void SaveDataAddressConfirmed()
        {
            var view = Navigator.View<SettingsLocationServicesViewModel>(this);

            if (DistanceSliderValue < 1)
            {
                view.ShowError(AppResources.THRESHOLD_NULL, 2000);
                return;
            }

            // In C#, && binds tighter than ||. So this passes unless both latitude and longitude
            // print as one of the three zero spellings. ToString uses the current culture, hence
            // the comma form. Example: latitude 45.1 with longitude 0 passes, 0 with 0 fails, and
            // 200 with 200 passes.
            if (!_latitude.ToString().Equals("0.0") &&
                !_latitude.ToString().Equals("0,0") &&
                !_latitude.ToString().Equals("0") ||
               !_longitude.ToString().Equals("0.0") &&
               !_longitude.ToString().Equals("0,0") &&
               !_longitude.ToString().Equals("0"))
            {
                var plantInfo = cAppData.Instance.PlantGatewaysInfo?.Find(plant => plant.ID == cAppData.Instance.PlantID);
                if (plantInfo != null)
                {
                    plantInfo.Lat = _latitude;
                    plantInfo.Lng = _longitude;
                    plantInfo.LastDistance = 0;
                    plantInfo.Address = LocationAddress;
                    // The same coordinates are also written to the thermostat configuration XML
                    // for the logged-in user, plant and gateway.
                    var configurationProvider = new ThermostatConfigurationProvider(cAppDataLogin.Instance.User, cAppData.Instance.PlantID, cAppData.Instance.GatewayID)
                    {
                        Latitude = _latitude.ToString(),
                        Longitude = _longitude.ToString()                       
                    };
                    configurationProvider.SaveToXml();
                }
                cAppData.Instance.PlantListLocTBupdate = true;
                cAppData.Instance.PlantJustChanged = true;
                cAppData.SaveAppData(cAppData.Instance);
            }
            else
            {
                view.ShowError(AppResources.ADDRESS_NULL, 2000);
                TraceIt(ClassName, "OkClicked", $"{AppResources.ADDRESS_NULL}: {_latitude} {_longitude}", cLogger.enLoggingType.Error, null);
            }
        }

        #endregion

        #region CH

        /// <summary>
        /// Deletes a device's geolocation on the server and removes its row. The result starts as
        /// GatewayNotFound. So an exception, or a NotFound reply, ends with the failure message in
        /// finally. Other failure codes, such as GatewayUnauthorized after a failed re-login, end
        /// without one.
        /// </summary>
        async Task OnDeleteDeviceCommand(DeviceListViewItem item)
        {
            var view = Navigator.View<SettingsLocationServicesViewModel>(this);
            if (view != null && !IsOperationRunning)
            {
                IsOperationRunning = true;

                if (!await CheckInternetConnection())
                {
                    SetToFalseIsOperationRunning(1000);
                    return;
                }

                var restOperationResult = cClientREST.enDeleteGateway.GatewayNotFound;

                try
                {
                    await view.ShowSpinningOperationAsync(AppResources.OPERATION_IN_PROGRESS);

                    restOperationResult = await RESTDeleteDevice(item);

                    if (restOperationResult == cClientREST.enDeleteGateway.GatewayDeleted)
                    {
                        Devices.Remove(item);

                        // The backup entry is kept but marked disabled instead of being removed.
                        var devBackup = _devicesBackup?.FirstOrDefault(devBackup => devBackup.DeviceName != null && devBackup.DeviceName.Equals(item.DeviceName));
                        if (devBackup != null) devBackup.IsEnabled = false;

                        cAppData.Instance.PlantListLocTBupdate = true;
                        cAppData.SaveAppData(cAppData.Instance);
                    }
                }
                catch (Exception e)
                {
                    TraceIt(ClassName, "OnDeleteDeviceCommand", $"Exception occurred while trying to remove a device from service location for plant: {cAppData.Instance.PlantID}", cLogger.enLoggingType.Error, e);
                }
                finally
                {
                    if (view.IsSpinningWheelRunning)
                    {
                        await view.StopSpinningOperationAsync();
                    }

                    if (restOperationResult == cClientREST.enDeleteGateway.GatewayNotFound)
                    {
                        view.ShowError(AppResources.OPERATION_FAILED, 2000);
                    }
                }

                SetToFalseIsOperationRunning(1000);
            }
        }

        /// <summary>
        /// Saves a renamed device. Without a connection the name is reverted at once. A missing
        /// backup, a blank name, an unchanged name, or IsUser being false stops before any REST
        /// call. Only a KO result reverts the name and shows an error. Any other code apart from OK
        /// leaves the edited name in the row, and the backup keeps the old one.
        /// </summary>
        async Task OnConfirmEditCommand(DeviceListViewItem item)
        {
            if (!IsOperationRunning)
            {
                IsOperationRunning = true;

                var view = Navigator.View<SettingsLocationServicesViewModel>(this);
                var storedDevInfo = _devicesBackup.FirstOrDefault(tempDev => tempDev.DeviceName.Equals(item.DeviceName));

                if (!await CheckInternetConnection())
                {
                    if (storedDevInfo != null) item.Name = storedDevInfo.Name;

                    SetToFalseIsOperationRunning(1000);
                    return;
                }

                if (storedDevInfo == null)
                {
                    if (view.IsSpinningWheelRunning)
                        view.StopSpinningOperation();

                    view.ShowError(AppResources.OPERATION_FAILED, 2000);
                    SetToFalseIsOperationRunning(1000);
                    return;
                }

                // IsNullOrWhiteSpace already covers the null and empty cases that IsNullOrEmpty
                // checks.
                if (string.IsNullOrEmpty(item.Name) || string.IsNullOrWhiteSpace(item.Name))
                {
                    view.ShowError(AppResources.EMPTY_DEVICE_NAME_ERROR, 2000);
                    item.Name = storedDevInfo.Name;
                    SetToFalseIsOperationRunning(1000);
                    return;
                }

                if (!IsUser || item.Name.Equals(storedDevInfo.Name))
                {
                    SetToFalseIsOperationRunning(1000);
                    return;
                }

                // Starts as KO so that an exception in the REST call is handled as a failure in
                // finally.
                var restOperationResult = cSaveUserGeolocalizedResult.enResultCode.KO;

                try
                {
                    await view.ShowSpinningOperationAsync(AppResources.OPERATION_IN_PROGRESS);

                    restOperationResult = await RESTDeviceUpdate(item);
                }
                catch (Exception e)
                {
                    TraceIt(ClassName, "OnSaveEditedDeviceNameCommand",
                        "Exception while trying to update device geolocalization name!" + e.Message,
                        cLogger.enLoggingType.Error, e);
                }
                finally
                {
                    await view.StopSpinningOperationAsync();

                    if (restOperationResult == cSaveUserGeolocalizedResult.enResultCode.OK)
                    {
                        var devBackup = _devicesBackup?.FirstOrDefault(devBackup => devBackup.DeviceName.Equals(item.DeviceName));
                        if (devBackup != null) devBackup.Name = item.Name;
                    }
                    else if (restOperationResult == cSaveUserGeolocalizedResult.enResultCode.KO)
                    {
                        TraceIt(ClassName, "OnSaveEditedDeviceNameCommand", "Operation failed!",
                            cLogger.enLoggingType.Error);
                        item.Name = storedDevInfo.Name;
                        view.ShowError(AppResources.OPERATION_FAILED, 2000);
                    }
                }

                SetToFalseIsOperationRunning(1000);
            }
        }

        /// <summary>
        /// Pushes a device's enabled state. Unlike the other handlers, it neither checks
        /// IsOperationRunning nor tests the connection first. A missing connection surfaces as
        /// KONetNotAvailable from the REST call.
        /// </summary>
        async Task OnDeviceEnableDisableToggleCommand(DeviceListViewItem item)
        {
            var view = Navigator.View<SettingsLocationServicesViewModel>(this);

            if (item == null)
                return;

            var deviceToCheck = _devicesBackup?.FirstOrDefault(tempDev => tempDev.DeviceName.Equals(item.DeviceName));

            if (deviceToCheck == null)
            {
                TraceIt(ClassName, "OnDeviceEnableDisableToggleCommand", $"ERROR: Can't find selected device in Backup list! Skip operation!", cLogger.enLoggingType.Error);
                if (view.IsSpinningWheelRunning) view.StopSpinningOperation();
                view.ShowError(AppResources.OPERATION_FAILED, 2000);
                return;
            }

            if (!IsUser)
                return;

            // Stops when the bound value already matches the backup. That covers bindings that set
            // the same value, and a revert from a failed attempt that invokes this command again.
            if (item.IsEnabled == deviceToCheck.IsEnabled)
                return;

            TraceIt(ClassName, "OnDeviceEnableDisableToggleCommand", $"Setting enable = {item.IsEnabled} for device with DeviceName = {item.DeviceName}", cLogger.enLoggingType.Disco);

            cSaveUserGeolocalizedResult.enResultCode result = cSaveUserGeolocalizedResult.enResultCode.KO;

            try
            {
                view.ShowSpinningOperation(AppResources.OPERATION_IN_PROGRESS);
                result = await RESTDeviceUpdate(item);
            }
            catch (Exception e)
            {
                TraceIt(ClassName, "OnDeviceEnableDisableToggleCommand", "Exception while trying to update device geolocalization enable/disable!" + e.Message, cLogger.enLoggingType.Error, e);
            }
            finally
            {
                view.StopSpinningOperation();

                switch (result)
                {
                    case cSaveUserGeolocalizedResult.enResultCode.OK:
                        var devBackup = _devicesBackup?.FirstOrDefault(devBackup => devBackup.DeviceName.Equals(item.DeviceName));
                        if (devBackup != null) devBackup.IsEnabled = item.IsEnabled;
                        break;

                    case cSaveUserGeolocalizedResult.enResultCode.KONetNotAvailable:
                        TraceIt(ClassName, "OnDeviceEnableDisableToggleCommand", "Connection unavailable", cLogger.enLoggingType.Error);
                        // On failure the toggle is flipped back, so the row again shows the state
                        // the backup still holds.
                        item.IsEnabled = !item.IsEnabled;
                        view.ShowError(AppResources.LOGIN_KO_ConnectionUnavailable, 2000);
                        break;

                    default:
                        TraceIt(ClassName, "OnDeviceEnableDisableToggleCommand", "Operation failed!", cLogger.enLoggingType.Error);
                        item.IsEnabled = !item.IsEnabled;
                        view.ShowError(AppResources.OPERATION_FAILED, 2000);
                        break;
                }

                // Runs on every path that reaches the REST call, whatever the result.
                cAppData.Instance.PlantListLocTBupdate = true;
                cAppData.SaveAppData(cAppData.Instance);
            }
        }

        /// <summary>
        /// Opens the consent popup without the parameter that OnLocationStateChangedCommand passes,
        /// so the popup can tell that the request didn't come from the switch.
        /// </summary>
        async Task OnCheckGeolocationConsentCommand()
        {
            var view = Navigator.View<SettingsLocationServicesViewModel>(this);
            view?.OnActRequest(view.lcPagesType, enPageRequestType.ShowGeoConsentPopup);
        }

        /// <summary>
        /// Shared push step for the switch, address and distance commands. OK records the current
        /// values as the new backups and reports the toggle result to the view.
        /// ConnectionNotAvailable restores the backups without a message. Any other code except
        /// TokenUnauthorized shows an error and restores as well. After a restore it broadcasts
        /// ForcedLocationServicesState with the restored switch value. TokenUnauthorized only
        /// returns here after TryLogin has already shown an alert and forced a logout, so nothing
        /// is restored.
        /// </summary>
        async Task UserUpdatedPlantGeolocalization(cPageMasterTypeContent view, cPushPlant dataToSave)
        {
            var result = cClientREST.enPushPlantResult.KO;

            try
            {
                view.ShowSpinningOperation(AppResources.OPERATION_IN_PROGRESS);

                result = await RESTLocationIsEnabledSet(dataToSave);
            }
            catch (Exception e)
            {
                TraceIt(ClassName, nameof(UserUpdatedPlantGeolocalization),
                    $"Exception while trying to update plant geolocalization property!{e.Message}",
                    cLogger.enLoggingType.Error, e);
            }
            finally
            {
                view.StopSpinningOperation();

                switch (result)
                {
                    case cClientREST.enPushPlantResult.OK:
                        view.OnFunctionResult(enPagesType.P0033_LocationService, enPageFunctionResult.LocationServiceToggle, null);
                        _plocationIsEnabledBackup = LocationIsEnabled;
                        _pDistanceSliderValueBackup = DistanceSliderValue;
                        _pLocationAddressBackup = LocationAddress;
                        break;

                    case cClientREST.enPushPlantResult.ConnectionNotAvailable:
                        // SetValuesNoUser is called without coordinates, so _latitude and
                        // _longitude are reloaded from the stored plant info whenever the current
                        // plant is found.
                        SetValuesNoUser(_plocationIsEnabledBackup, null, _pDistanceSliderValueBackup,
                            _pLocationAddressBackup);
                        MessagingCenter.Send<object, Tuple<bool, bool>>(this,
                            CommunicationMessage.ForcedLocationServicesState.ToString(),
                            new Tuple<bool, bool>(LocationIsEnabled, true));
                        break;

                    default:
                        if (result != cClientREST.enPushPlantResult.TokenUnauthorized)
                        {
                            view.ShowError(AppResources.OPERATION_FAILED, 2000);
                            SetValuesNoUser(_plocationIsEnabledBackup, null,
                                            _pDistanceSliderValueBackup,
                                            _pLocationAddressBackup);
                            MessagingCenter.Send<object, Tuple<bool, bool>>(this,
                                CommunicationMessage.ForcedLocationServicesState.ToString(),
                                new Tuple<bool, bool>(LocationIsEnabled, true));
                        }

                        break;
                }

                // Changed is cleared on every outcome.
                Changed = false;
            }
        }


        /// <summary>
        /// Forwards REST client log messages to the trace at Disco level. The incoming logging type
        /// isn't used.
        /// </summary>
        void MyClientREST_LoggingActivity(cClientREST.enLogging loggingType, string message)
        {
            TraceIt(ClassName, "LoggingActivity", message, cLogger.enLoggingType.Disco);
        }

        #endregion

        #region Datas

        /// <summary>
        /// Payload for a threshold change. A threshold below 1 shows an error, but the payload is
        /// still built and returned. The coordinates and address come from the stored plant info,
        /// not from unsaved edits.
        /// </summary>
        cPushPlant GetPushDataSliderValueConfirmed()
        {
            var view = Navigator.View<SettingsLocationServicesViewModel>(this);

            var plantInfo = cAppData.Instance.PlantGatewaysInfo?.FirstOrDefault(arg => arg.ID == cAppData.Instance.PlantID);

            if (DistanceSliderValue < 1)
                view.ShowError(AppResources.THRESHOLD_NULL, 2000);

            var data = new cPushPlant { Threshold = _distanceSliderValue };
            // Enabled is set to 1 whenever it reads 0 after construction, so these payloads never
            // send 0 in that field.
            if (data.Enabled == 0) data.Enabled = 1;

            if (plantInfo != null)
            {
                data.Lat = plantInfo.Lat;
                data.Lng = plantInfo.Lng;
                data.Address = plantInfo.Address;
            }

            Changed = false;
            return data;
        }

        /// <summary>
        /// Payload for an address change. It takes _latitude and _longitude as left by
        /// CheckUserAddress, so it has to be built after that check.
        /// </summary>
        cPushPlant GetPushDataAddressConfirmed()
        {
            var data = new cPushPlant();
            if (data.Enabled == 0)
                data.Enabled = 1;

            data.Lat = _latitude;
            data.Lng = _longitude;
            data.Address = LocationAddress;
            return data;
        }

        /// <summary>
        /// Payload for a switch change. When the plant is found, the slider is reset to its backup,
        /// so an unconfirmed slider move is dropped and the stored threshold stays in effect.
        /// GeolocEnable is 1 when location services are on and 0 when they are off.
        /// </summary>
        cPushPlant GetPushDataLocationServicesStateChanged()
        {
            var plantInfo = cAppData.Instance.PlantGatewaysInfo?.FirstOrDefault(arg => arg.ID == cAppData.Instance.PlantID);

            var data = new cPushPlant();
            if (data.Enabled == 0)
                data.Enabled = 1;

            if (plantInfo != null)
            {
                data.Lat = plantInfo.Lat;
                data.Lng = plantInfo.Lng;
                data.Address = plantInfo.Address;
                DistanceSliderValue = _pDistanceSliderValueBackup;
            }

            data.GeolocEnable = _locationIsEnabled.Equals(true) ? 1 : 0;
            return data;
        }

        #endregion
        #region REST

        /// <summary>
        /// Pushes plant data with the plant name added from PlantGatewaysInfo. A TokenUnauthorized
        /// reply triggers one re-login. On success a new client is built with the refreshed token,
        /// and the push is retried through the retry block with a count of 3 and an empty wait
        /// action. A failed login returns TokenUnauthorized or KO, mapped from the login code. Any
        /// exception returns KO.
        /// </summary>
        async Task<cClientREST.enPushPlantResult> RESTLocationIsEnabledSet(cPushPlant pushPlant)
        {
            try
            {
                _retryBlock ??= DependencyService.Get<IRetryBlock>();

                var restClient = new cClientREST(
                                    cAppData.Instance.ProjectKey,
                                    cAppData.Instance.Token,
                                    cAppData.Instance.CurrentCulture);
                restClient.LoggingActivity += MyClientREST_LoggingActivity;
                restClient.Logging = cClientREST.enLogging.DebugMode;
                restClient.SetLogging();

                var plantToName = cAppData.Instance.PlantGatewaysInfo?.FirstOrDefault(arg => arg.ID == cAppData.Instance.PlantID);

                if (plantToName != null)
                {
                    pushPlant.PlantName = plantToName.Name;
                }

                // The local function captures the restClient variable, not its value. After the
                // reassignment below, the retries use the new client.
                async Task<cClientREST.enPushPlantResult> RestCallAction()
                {
                    return await restClient.PushPlantData(cAppData.Instance.PlantID, pushPlant);
                }

                void OnWaitAction()
                {
                }

                var restOperationResult = await RestCallAction();
                if (restOperationResult.Equals(cClientREST.enPushPlantResult.TokenUnauthorized))
                {
                    var result = await TryLogin(restClient);
                    if (result != cLoginResult.enResultCode.OK)
                    {
                        CleanUpClientRest(ref restClient);

                        return (result == cLoginResult.enResultCode.LOGINTokenUnauth)
                                ? cClientREST.enPushPlantResult.TokenUnauthorized
                                : cClientREST.enPushPlantResult.KO;
                    }

                    // TryLogin has just stored the new token in cAppData.Instance.Token, so the
                    // rebuilt client sends it.
                    restClient = InitClientRest(cAppData.Instance.ProjectKey, cAppData.Instance.Token, cAppData.Instance.CurrentCulture);

                    restOperationResult = await _retryBlock.TryMultipleTimesAsync(3, RestCallAction, OnWaitAction).ConfigureAwait(false);
                }

                CleanUpClientRest(ref restClient);

                return restOperationResult;
            }
            catch (Exception e)
            {
                TraceIt(ClassName, nameof(RESTLocationIsEnabledSet),
                        "Exception occurred while trying to push plant data",
                        cLogger.enLoggingType.Error, e);

                return cClientREST.enPushPlantResult.KO;
            }
        }

        /// <summary>
        /// Sends a PUT with a device's name and enabled flag. Provider must parse as an int, which
        /// is cast to cClientREST.enProvider. Otherwise KO is returned before any request.
        /// TokenUnauthorized triggers one re-login, then the same client gets new headers and
        /// retries once.
        /// </summary>
        async Task<cSaveUserGeolocalizedResult.enResultCode> RESTDeviceUpdate(DeviceListViewItem device)
        {
            try
            {
                if (!int.TryParse(device.Provider, out var provider))
                {
                    return cSaveUserGeolocalizedResult.enResultCode.KO;
                }

                var restClient = new cClientREST(
                                        cAppData.Instance.ProjectKey,
                                        cAppData.Instance.Token,
                                        cAppData.Instance.CurrentCulture);


                cSaveUserGeolocalizedResult restOperationResult = await restClient
                        .SaveUserGeolocalizedRest(
                                cAppData.Instance.PlantID,
                                device.DeviceName,
                                device.Name,
                                device.RegistrationID,
                                string.Empty,
                                device.IsEnabled ? 1 : 0,
                                (cClientREST.enProvider)provider,
                                isPut: true).ConfigureAwait(false);

                if (restOperationResult.ResultCode
                    .Equals(cSaveUserGeolocalizedResult.enResultCode.TokenUnauthorized))
                {
                    var result = await TryLogin(restClient);
                    if (result != cLoginResult.enResultCode.OK)
                    {
                        CleanUpClientRest(ref restClient);

                        return result == cLoginResult.enResultCode.LOGINTokenUnauth
                            ? cSaveUserGeolocalizedResult.enResultCode.TokenUnauthorized
                            : cSaveUserGeolocalizedResult.enResultCode.KO;
                    }

                    RESTClientUpdateToken(restClient, cAppData.Instance.Token);

                    restOperationResult = await restClient
                                                    .SaveUserGeolocalizedRest(
                                                        cAppData.Instance.PlantID,
                                                        device.DeviceName,
                                                        device.Name,
                                                        device.RegistrationID,
                                                        string.Empty,
                                                        device.IsEnabled ? 1 : 0,
                                                        (cClientREST.enProvider)provider,
                                                        isPut: true)
                                                    .ConfigureAwait(false);
                }

                CleanUpClientRest(ref restClient);

                return restOperationResult.ResultCode;
            }
            catch (Exception e)
            {
                TraceIt(ClassName, "RESTDeviceUpdate", "Exception while trying to update device geolocalization name!" + e.Message, cLogger.enLoggingType.Error, e);

                return cSaveUserGeolocalizedResult.enResultCode.KO;
            }
        }

        /// <summary>
        /// Deletes a device's geolocation by UserGeolocId. This method has no try/catch, so
        /// exceptions reach the catch in OnDeleteDeviceCommand. After a re-login the request is
        /// repeated once. Any reply to that retry other than GatewayDeleted is reported as
        /// GatewayNotFound.
        /// </summary>
        async Task<cClientREST.enDeleteGateway> RESTDeleteDevice(DeviceListViewItem device)
        {
            var restClient = new cClientREST(
                                    cAppData.Instance.ProjectKey,
                                    cAppData.Instance.Token,
                                    cAppData.Instance.CurrentCulture);

            var headerParams = new Dictionary<string, object>
            {
                {"prj_name", cAppData.Instance.ProjectKey},
                {"auth_token", cAppData.Instance.Token},
                {"Accept-Language", cAppData.Instance.CurrentCulture}
            };

            // The three headers are set explicitly on the client before the first delete request.
            restClient.SetHeaderParam(headerParams);

            var restOperationResult = await restClient
                                        .DeleteDeviceGeolocalized(cAppData.Instance.PlantID, device.UserGeolocId)
                                        .ConfigureAwait(false);

            if (restOperationResult.Equals(cClientREST.enDeleteGateway.GatewayUnauthorized))
            {
                var result = await TryLogin(restClient);
                if (result != cLoginResult.enResultCode.OK)
                {
                    CleanUpClientRest(ref restClient);

                    return
                        result == cLoginResult.enResultCode.LOGINTokenUnauth
                            ? cClientREST.enDeleteGateway.GatewayUnauthorized
                            : cClientREST.enDeleteGateway.GatewayNotFound;
                }

                RESTClientUpdateToken(restClient, cAppData.Instance.Token);

                restOperationResult = await restClient
                                            .DeleteDeviceGeolocalized(cAppData.Instance.PlantID, device.UserGeolocId)
                                            .ConfigureAwait(false);

                restOperationResult = restOperationResult == cClientREST.enDeleteGateway.GatewayDeleted
                                        ? restOperationResult
                                        : cClientREST.enDeleteGateway.GatewayNotFound;
            }

            CleanUpClientRest(ref restClient);

            return restOperationResult;
        }

        /// <summary>
        /// Logs in again with the stored credentials and push token. LOGINTokenUnauth or
        /// LOGINPwdModified clears the stored passwords, saves login data, waits for the user to
        /// close an alert, then sends ForcedLogout aimed at the portal login page. On OK the new
        /// token is written to cAppData.Instance but not saved here. The raw result code is
        /// returned for the caller to map.
        /// </summary>
        async Task<cLoginResult.enResultCode> TryLogin(cClientREST myClientRest)
        {
            var loginResult = await myClientRest.LoginUser(cAppDataLogin.Instance.User, cAppDataLogin.Instance.Password, cAppData.Instance.CurrentPushToken);

            if (loginResult.ResultCode.Equals(cLoginResult.enResultCode.LOGINTokenUnauth) || loginResult.ResultCode.Equals(cLoginResult.enResultCode.LOGINPwdModified))
            {
                cAppDataLogin.Instance.Password = string.Empty;
                cAppDataLogin.Instance.LastValidPassword = string.Empty;

                cAppDataLogin.SaveAppData(cAppDataLogin.Instance);

                await new SyncFusionAlert(string.Empty,
                    loginResult.ResultCode.Equals(cLoginResult.enResultCode.LOGINTokenUnauth) ? AppResources.COMMISSIONING_ERROR_PORTAL_UNAUTHORIZED : AppResources.PWD_CHANGED,
                    AppResources.OK).ShowAsync();

                MessagingCenter.Send<object, enPagesType>(this, CommunicationMessage.ForcedLogout.ToString(), enPagesType.SettingsPortalLogin);
            }

            if (loginResult.ResultCode == cLoginResult.enResultCode.OK)
            {
                cAppData.Instance.Token = loginResult.Token;
            }

            return loginResult.ResultCode;
        }

        #endregion
        #endregion

        #region Check Address
        /// <summary>
        /// Turns a typed address into coordinates. It returns true when the push should go ahead.
        /// An empty address sets both coordinates to 200 without a lookup and returns true. A
        /// lookup with no results shows an error, restores the address backup and returns false. A
        /// null address throws on Equals and ends in the outer catch with false.
        /// </summary>
        async Task<bool> CheckUserAddress(string userAddress)
        {
            var view = Navigator.View<SettingsLocationServicesViewModel>(this);

            try
            {
                if (userAddress.Equals(string.Empty))
                {
                    TraceIt(ClassName, "CheckUserAddress", "User inserted an empty address: remove GPS information", cLogger.enLoggingType.Disco);

                    _latitude = 200;
                    _longitude = 200;
                }
                else
                {
                    try
                    {
                        TraceIt(ClassName, "CheckUserAddress", $"User manually inserted an address: {userAddress}. Trying to retrieve coordinates...", cLogger.enLoggingType.Disco);

                        DependencyService.Get<ICustomApp>().FirebaseLogEvent(enFirebaseEvents.Geoloc, string.Empty, string.Empty);

                        var deviceLocations = await cUtils.GetPositionsForAddressHttp(userAddress, cAppData.Instance.CurrentCulture);

                        if (deviceLocations.Count == 0)
                        {
                            TraceIt(ClassName, "CheckUserAddress", $"Unable retrieve coordinates for address \"{userAddress}\".", cLogger.enLoggingType.Disco);
                            view.ShowError(AppResources.GPS_ADDRESS_RESOLUTION_ERROR + " " + AppResources.TRY_AGAIN, 2000);

                            // IsUser is true at this point, so restoring the address sets
                            // _mustCheckAddress again.
                            LocationAddress = _pLocationAddressBackup;
                            return false;
                        }

                        _latitude = 200;
                        _longitude = 200;

                        // Missing keys give an empty display address and zero coordinates.
                        // Newlines in the returned address become spaces.
                        var displayAddress = deviceLocations.ContainsKey(Constants.Address) ? ((string)deviceLocations[Constants.Address]).Replace('\n', ' ') : string.Empty;
                        _latitude = deviceLocations.ContainsKey(Constants.Latitude) ? (double)deviceLocations[Constants.Latitude]! : 0;
                        _longitude = deviceLocations.ContainsKey(Constants.Longitude) ? (double)deviceLocations[Constants.Longitude]! : 0;

                        // Only when neither coordinate equals 200 is the geocoded address applied
                        // through SetValuesNoUser. That also makes it the new address backup,
                        // before any push has confirmed it.
                        if (_latitude != 200 && _longitude != 200)
                        {
                            SetValuesNoUser(null, null, null, displayAddress, null, _latitude, _longitude);
                            TraceIt(ClassName, "CheckUserAddress", $"Address calculated for address {userAddress} and coordinates \"lat={_latitude}, long={_longitude}\": {LocationAddress}", cLogger.enLoggingType.Disco);
                        }
                    }
                    catch (Exception ex)
                    {
                        TraceIt(ClassName, "CheckUserAddress", $"Exception occurred while trying to validate user address \"{userAddress}\"!", cLogger.enLoggingType.Error, ex);
                        view.ShowError(AppResources.GPS_ADDRESS_RESOLUTION_ERROR, 2000);
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                TraceIt(ClassName, "CheckUserAddress", "Exception while managing plant address!", cLogger.enLoggingType.Error, ex);
                return false;
            }
        }
        #endregion
        #region HELPER REST

        /// <summary>
        /// Replaces the header set on an existing client so that its next call sends newToken.
        /// </summary>
        static void RESTClientUpdateToken(cClientREST client, string newToken)
        {
            var headerParams = new Dictionary<string, object>
            {
                {"prj_name", cAppData.Instance.ProjectKey},
                {"Accept-Language", cAppData.Instance.CurrentCulture},
                {"auth_token", newToken}
            };

            client.SetHeaderParam(headerParams);
        }

        /// <summary>
        /// Builds a client after a re-login. Empty values are left out of the headers, and logging
        /// follows _LoggingLevel. Returns null if anything throws.
        /// </summary>
        cClientREST InitClientRest(string projectKey, string token, string acceptLanguage)
        {
            try
            {
                var headerParams = new Dictionary<string, object>();
                if (!string.IsNullOrEmpty(projectKey))
                {
                    headerParams.Add("prj_name", projectKey);
                }

                if (!string.IsNullOrEmpty(token))
                {
                    headerParams.Add("auth_token", token);
                }

                if (!string.IsNullOrEmpty(acceptLanguage))
                {
                    headerParams.Add("Accept-Language", acceptLanguage);
                }

                var restClient = new cClientREST
                {

                    Logging = (cClientREST.enLogging)_LoggingLevel
                };

                restClient.LoggingActivity += MyClientREST_LoggingActivity;
                restClient.SetLogging();

                restClient.SetHeaderParam(headerParams);

                return restClient;
            }
            catch (Exception e)
            {
                TraceIt("SetClientRest", nameof(InitClientRest), e.Message, cLogger.enLoggingType.Error, e);
                return null;
            }
        }

        /// <summary>
        /// Takes the variable by ref so that the caller's reference is set to null after the client
        /// is unsubscribed from logging and disposed.
        /// </summary>
        void CleanUpClientRest(ref cClientREST clientRest)
        {
            try
            {
                if (clientRest != null)
                {
                    clientRest.LoggingActivity -= MyClientREST_LoggingActivity;
                    clientRest.Logging = cClientREST.enLogging.OFF;
                    clientRest.SetLogging();
                    clientRest.Dispose();
                    clientRest = null;
                }
            }
            catch (Exception e)
            {
                TraceIt("SetClientRest", nameof(CleanUpClientRest), e.Message, cLogger.enLoggingType.Error, e);
            }
        }

        /// <summary>
        /// Wraps the connectivity check in a spinner and shows a 3-second error when offline. With
        /// no view it returns false without checking.
        /// </summary>
        async Task<bool> CheckInternetConnection()
        {
            var view = Navigator.View<SettingsLocationServicesViewModel>(this);

            if (view != null)
            {
                await view.ShowSpinningOperationAsync(AppResources.OPERATION_IN_PROGRESS);
                var connection = await _checkConnectivity.CheckConnection();
                await view.StopSpinningOperationAsync();

                if (!connection)
                    view.ShowError(AppResources.LOGIN_KO_ConnectionUnavailable, 3000);


                return connection;
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Last values confirmed by the server or loaded through SetValuesNoUser.
        /// UserUpdatedPlantGeolocalization writes them back after a failed push.
        /// </summary>
        bool _plocationIsEnabledBackup;
        int _pDistanceSliderValueBackup;
        string _pLocationAddressBackup;
        /// <summary>
        /// Coordinates for the address push. They are set by SetValuesNoUser and CheckUserAddress,
        /// and read by GetPushDataAddressConfirmed and SaveDataAddressConfirmed.
        /// </summary>
        double _latitude;
        private double _longitude = 200;
    }
}
