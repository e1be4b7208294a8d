/*
 * Shows the existing profile programs so that one can be copied into a new profile. The programs
 * come from ProfileManager for Monday and for the wizard's heating or cooling type. The list is
 * rebuilt each time the page is shown and whenever the manager reports a deleted item. Confirm
 * duplicates the selected program under its title plus the COPY text, sets up EditProgramViewModel
 * for the new profile id, and tells the page that the copy was confirmed.
 */
namespace Galsarel.App.LibPages.Wizard.ViewModels
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using Autofac;
    using Common;
    using Managers;
    using Commons.Enums;
    using Localization;
    using Navigation;
    using Xamarin.Forms;
    using ViewModel;
    using System.Windows.Input;
    using XmlStoreData;

    public class CopyProgramsViewModel : WizardViewModelBase
    {
        private string errorText = string.Empty;

        /// <summary>
        /// Stays true until OnShowEvent reads the thermostat configuration; GetPrograms copies it
        /// onto every timeline item.
        /// </summary>
        private bool isCelsius = true;

        private ProfileProgramTimeline selectedThermostatProfile;

        private ObservableCollection<ProfileProgramTimeline> thermostatPrograms;

        private ProfileManager profileManager;

        /// <summary>
        /// Holds the negation of ProfileManager.CanAddProfile and is refreshed on every GetPrograms
        /// call.
        /// </summary>
        private bool maxProfilesReached;

        public CopyProgramsViewModel(INavigator navigator)
        {
            this.Navigator = navigator;

            this.ConfirmCommand = new Command(this.Confirm, () => { return !this.IsOperationRunning; });

            
            this.profileManager = Bootstrapper.Instance.Container.Resolve<ProfileManager>();
            // Any deletion reported by the manager rebuilds the list and the selection, including
            // before OnShowEvent has read the unit.
            this.profileManager.OnDeletedItem += (sender, e) => DeletedProfile();
        }

        private void DeletedProfile()
        {
            ShowPrograms();
        }

        protected override void OnShowEvent()
        {
            base.OnShowEvent();

            // The unit is read before ShowPrograms, because GetPrograms writes it onto the items.
            ThermostatConfigurationProvider confProvider = new ThermostatConfigurationProvider(cAppDataLogin.Instance.User, cAppData.Instance.PlantID, cAppData.Instance.GatewayID);

            this.isCelsius = confProvider.IsCelsius;

            this.ErrorText = string.Empty;

            this.ShowPrograms();
        }

        private void ShowPrograms()
        {
            this.ThermostatPrograms = this.GetPrograms();

            // Seleziona il primo profilo della gateway
            if (this.ThermostatPrograms.Count > 0)
            {
                // If no program is marked, the first one is marked. If several are marked, the
                // first marked one becomes SelectedThermostatProfile. An empty list sets the
                // selection to null, and Confirm then does nothing.
                if (!this.ThermostatPrograms.Any(p => p.IsSelected))
                {
                    this.ThermostatPrograms.First().IsSelected = true;
                }

                this.SelectedThermostatProfile = this.ThermostatPrograms.First(p => p.IsSelected);
            }
            else
            {
                this.SelectedThermostatProfile = null;
            }
        }

        public ICommand ProgramSettingsCommand { get; set; }

        public ICommand ConfirmCommand { get; set; }

        public string ErrorText
        {
            get { return this.errorText; }

            set
            {
                this.errorText = value;
                this.OnPropertyChanged("ErrorText");
            }
        }

        public ObservableCollection<ProfileProgramTimeline> ThermostatPrograms
        {
            get
            {
                return this.thermostatPrograms;
            }

            set
            {
                this.thermostatPrograms = value;
                this.OnPropertyChanged("ThermostatPrograms");
            }
        }

        public ProfileProgramTimeline SelectedThermostatProfile
        {
            get
            {
                return this.selectedThermostatProfile;
            }

            set
            {
                this.selectedThermostatProfile = value;
                this.OnPropertyChanged("SelectedThermostatProfile");
            }
        }


        public bool MaxProfilesReached
        {
            get
            {
                return this.maxProfilesReached;
            }

            set
            {
                this.maxProfilesReached = value;
                this.OnPropertyChanged("MaxProfilesReached");
            }
        }

        private ObservableCollection<ProfileProgramTimeline> GetPrograms()
        {
            ObservableCollection<ProfileProgramTimeline> programs = this.profileManager.ProfileProgramsForDay(WeekDays.Monday, this.WizardSharedData.TemperatureProgramType == TemperatureProgramType.Heating);
            this.MaxProfilesReached = !this.profileManager.CanAddProfile();
            // Every item of every program gets the current unit, so the timelines display in it.
            foreach (ProfileProgramTimeline item in programs)
            {
                foreach (TimelineItem i in item.Items)
                {
                    i.IsCelsius = this.isCelsius;
                }
            }

            return programs;
        }

        private void Confirm()
        {
            this.IsOperationRunning = true;

            if (this.SelectedThermostatProfile != null)
            {
                bool isHeating = this.WizardSharedData.TemperatureProgramType == TemperatureProgramType.Heating;
                string name = this.SelectedThermostatProfile.Title + " " + AppResources.COPY;
                // A return of -1 means no copy was made, and the method ends with no message and
                // no navigation. Any other value is the new profile id, which is passed to
                // SetMode.
                int selectedProfile = this.profileManager.DuplicatePrograms(this.SelectedThermostatProfile, isHeating, name);

                if (selectedProfile != -1)
                {
                    EditProgramViewModel editProgramViewModel = Bootstrapper.Instance.Container.Resolve<EditProgramViewModel>();
                    // The EditProgramViewModel resolved from the container is set to
                    // DeleteProfileMode for the new profile on the current gateway, and its name
                    // is set to the copy name, before the page is notified.
                    editProgramViewModel.SetMode(EditProgramMode.DeleteProfileMode, isHeating, selectedProfile, null, cAppData.Instance.GatewayID);
                    editProgramViewModel.ProgramName = name;

                    DependencyService.Get<Common.CustomApp.ICustomApp>().FirebaseLogEvent(enFirebaseEvents.WiPums_Copy, "Copy", "");

                    var page = this.Navigator.View<CopyProgramsViewModel>(this);
                    page.OnFunctionResult(page.lcPagesType, enPageFunctionResult.CopyProgram_ConfirmCommand, null);
                }
            }

            this.SetToFalseIsOperationRunning(this.OperationDelay);
        }
    }
}
