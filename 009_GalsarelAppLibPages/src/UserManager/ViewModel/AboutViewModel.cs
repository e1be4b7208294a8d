/*
 * Backs the about page: it exposes the OS and device version, the app version and whether the
 * build runs in debug mode, and offers two commands. The weather credits command asks the current
 * view to open a fixed web address. The save command clears and stores the shared app data,
 * switches the portal to SelectedPortal and reconfigures the API addresses before asking the view
 * to finish the save. Going back sends a side-menu navigation message whose target depends on
 * login state and known plant gateways.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Galsarel.App.Common;
using Galsarel.App.Common.CustomApp;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Navigation;
using Galsarel.App.LibPages.ViewModel;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.UserManager.ViewModel
{
    public class AboutViewModel : ViewModelBase
    {
        public const string WeatherApi = "https://openweathermap.org/";
        public ICommand WeatherCreditsCommand { get; set; }
        public ICommand SaveCommand { get; set; }
        public string DeviceVersion { get; set; }
        public string AppVersion { get; set; }
        public bool IsDebugEnviroment { get; set; }
        private string _selectedPortal;
        private readonly cAppData _appData = cAppData.Instance;
        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the value is unchanged; its text
        /// is parsed as a portal name on save.
        /// </summary>
        public string SelectedPortal
        {
            get => _selectedPortal;
            set
            {
                _selectedPortal = value;
                OnPropertyChanged("SelectedPortal");
            }
        }

        public AboutViewModel(INavigator navigator)
        {
            Navigator = navigator;
            WeatherCreditsCommand = new Command(OnWeatherCreditsCommand);
            SaveCommand = new Command(async () => await OnSaveCommand());

            // Joins the platform name and the stored device version with a single space.
            DeviceVersion = Device.OS + " " + _appData.DeviceVersion;
            AppVersion = DependencyService.Get<ICustomApp>().GetAppVersion();
            IsDebugEnviroment = Constants.enCompileModeType == Constants.enCompileMode.enDebug;
        }

        protected override void OnShowEvent()
        {
            base.OnShowEvent();
            MessagingCenter.Send("AboutViewModel", CommunicationMessage.EnableSleepMode.ToString());
        }

        private void OnWeatherCreditsCommand()
        {
            var view = Navigator.View(this);
            var dictionary = new Dictionary<string, object>
            {
                { "URL2Start", WeatherApi }
            };
            view.OnActRequest(enPagesType.AboutView, enPageRequestType.WeatherCredits, dictionary);
        }

        /// <summary>
        /// Does nothing at all, not even saving, when the navigator finds no view for this view
        /// model. CleanData runs before SaveAppData, so the stored copy is the cleaned one. If
        /// SelectedPortal is null or matches no portal name, Enum.TryParse writes the enum's
        /// default value into the shared portal field, and the API addresses are then set for that
        /// value.
        /// </summary>
        private async System.Threading.Tasks.Task OnSaveCommand()
        {
            var view = Navigator.View(this);
            if (view != null)
            {
                await view.ShowSpinningOperationAsync(AppResources.ResourceManager.GetString("SAVING"));

                _appData.CleanData();
                cAppData.SaveAppData(_appData);
                Enum.TryParse(SelectedPortal, out NotManagedFields.portal);
                Utils.SetApiUrlsAndConstants(NotManagedFields.portal.ToString());

                var dictionary = new Dictionary<string, object>();
                view.OnActRequest(enPagesType.AboutView, enPageRequestType.Save, dictionary);

                await view.StopSpinningOperationAsync();
            }
        }

        /// <summary>
        /// Branches are checked in order: logged out goes to SettingsMain, logged in with at least
        /// one plant gateway goes to SelectPlant, anything else goes to Dashboard. The null check
        /// keeps Any from running on a missing list.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (!cAppData.Instance.IsLoggedState)
                MessagingCenter.Send<object, enPagesType>(this, CommunicationMessage.SideMenuNavigate.ToString(), enPagesType.SettingsMain);
            else if (cAppData.Instance.PlantGatewaysInfo != null && cAppData.Instance.PlantGatewaysInfo.Any())
                MessagingCenter.Send<object, enPagesType>(this, CommunicationMessage.SideMenuNavigate.ToString(), enPagesType.SelectPlant);
            else MessagingCenter.Send<object, enPagesType>(this, CommunicationMessage.SideMenuNavigate.ToString(), enPagesType.Dashboard);

            // Returns true to the caller of CallOnBackButtonPressed, where the base class returns
            // false.
            return true;
        }
    }
}
