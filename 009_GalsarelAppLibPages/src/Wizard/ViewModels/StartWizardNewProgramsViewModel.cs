/*
 * Drives the programs page for a thermostat. On show it points ProfileManager at the current user,
 * plant and gateway and raises changes for the two bindable flags, which ask ProfileManager on
 * every read. Each command reports a function result to the view to move to the next page, with
 * IsOperationRunning set around the call. Starting the wizard first stores the first free program
 * index as EditProfileId.
 */
using System.Windows.Input;
using Galsarel.App.Common;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Managers;
using Galsarel.App.LibPages.Navigation;
using Galsarel.App.LibPages.ViewModel;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Wizard.ViewModels
{
    /// <summary>
    /// The programs page of a thermostat that has some: start the wizard (a new program in the
    /// first free slot), program by hand (both need a free slot) or copy the programs.
    /// </summary>
    public class StartWizardNewProgramsViewModel : WizardViewModelBase
    {
        public StartWizardNewProgramsViewModel(INavigator navigator)
        {
            Navigator = navigator;
            StartWizardCommand = new Command(StartWizard, () => !IsOperationRunning);
            ProgramManuallyCommand = new Command(() => Open(enPageFunctionResult.TimePeriodsRequested), () => !IsOperationRunning);
            CopyProgramsCommand = new Command(() => Open(enPageFunctionResult.ResetPeriodsRequested), () => !IsOperationRunning);
        }

        public ICommand StartWizardCommand { get; set; }

        public ICommand ProgramManuallyCommand { get; set; }

        public ICommand CopyProgramsCommand { get; set; }

        public bool IsAtLeastOneProgram => ProfileManager.GetExistingProfilesCount() > 0;

        public bool IsStartWizardEnabled => ProfileManager.CanAddProfile();

        /// <summary>
        /// Resolved from the Bootstrapper on every access rather than held in a field.
        /// </summary>
        private static ProfileManager ProfileManager => Bootstrapper.InstanceOf<ProfileManager>();

        protected override void OnShowEvent()
        {
            base.OnShowEvent();
            // The directory is set before the notifications below so that both flags are
            // recomputed for the current thermostat's programs.
            ProfileManager.SetUserDirectoryPath(cAppDataLogin.Instance.User, cAppData.Instance.PlantID, cAppData.Instance.GatewayID);
            OnPropertyChanged(nameof(IsStartWizardEnabled));
            OnPropertyChanged(nameof(IsAtLeastOneProgram));
        }

        private void StartWizard()
        {
            int profile = ProfileManager.GetFirstAvailableProfileIndex();
            // A negative index means there is no free slot. The error is shown for 3000 ms and the
            // running flag is never set.
            if (profile < 0)
            {
                Navigator.View<StartWizardNewProgramsViewModel>(this).ShowError(AppResources.WIZARD_ADD_PROGRAMS_COUNT_ERROR, 3000);
                return;
            }
            ProfileManager.EditProfileId = profile;
            Open(enPageFunctionResult.ProgramType);
        }

        private void Open(enPageFunctionResult next)
        {
            IsOperationRunning = true;
            var view = Navigator.View<StartWizardNewProgramsViewModel>(this);
            view.OnFunctionResult(view.lcPagesType, next, null);
            SetToFalseIsOperationRunning(OperationDelay);
        }
    }
}
