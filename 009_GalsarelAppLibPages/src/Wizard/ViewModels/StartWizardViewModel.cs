/*
 * Runs the wizard's first page. Both buttons hand the view a function result that names the next
 * page. The wizard button first stores the first free program index in
 * ProfileManager.EditProfileId so that later pages edit that slot. IsStartWizardEnabled asks
 * ProfileManager each time it is read, so OnShowEvent sets the user directory first and then
 * raises the change.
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
    /// The wizard's first page: start the wizard (a new program in the thermostat's first free
    /// slot) or program by hand. Both need a free slot.
    /// </summary>
    public class StartWizardViewModel : WizardViewModelBase
    {
        public StartWizardViewModel(INavigator navigator)
        {
            Navigator = navigator;
            StartWizardCommand = new Command(StartWizard, () => !IsOperationRunning);
            ProgramManuallyCommand = new Command(() => Open(enPageFunctionResult.TimePeriodsRequested), () => !IsOperationRunning);
        }

        public ICommand StartWizardCommand { get; set; }

        public ICommand ProgramManuallyCommand { get; set; }

        public bool IsStartWizardEnabled => ProfileManager.CanAddProfile();

        private static ProfileManager ProfileManager => Bootstrapper.InstanceOf<ProfileManager>();

        protected override void OnShowEvent()
        {
            base.OnShowEvent();
            ProfileManager.SetUserDirectoryPath(cAppDataLogin.Instance.User, cAppData.Instance.PlantID, cAppData.Instance.GatewayID);
            OnPropertyChanged(nameof(IsStartWizardEnabled));
        }

        private void StartWizard()
        {
            // ProfileManager is fetched from the Bootstrapper on each use. A result below zero
            // stops here with an error shown for 3000 ms.
            int profile = ProfileManager.GetFirstAvailableProfileIndex();
            if (profile < 0)
            {
                Navigator.View<StartWizardViewModel>(this).ShowError(AppResources.WIZARD_ADD_PROGRAMS_COUNT_ERROR, 3000);
                return;
            }
            ProfileManager.EditProfileId = profile;
            Open(enPageFunctionResult.ProgramType);
        }

        private void Open(enPageFunctionResult next)
        {
            // While the flag is true, both commands' CanExecute returns false. The flag is handed
            // back through SetToFalseIsOperationRunning after the view has been told.
            IsOperationRunning = true;
            var view = Navigator.View<StartWizardViewModel>(this);
            view.OnFunctionResult(view.lcPagesType, next, null);
            SetToFalseIsOperationRunning(OperationDelay);
        }
    }
}
