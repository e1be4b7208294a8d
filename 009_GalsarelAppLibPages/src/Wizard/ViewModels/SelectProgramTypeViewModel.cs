/*
 * Lets the user choose a daily or a weekly program in the wizard, with weekly chosen at the start.
 * On Next it stores the choice in WizardSharedData.ProgramType and reports cProgramTypeSelected to
 * the page.
 */
using System.Windows.Input;
using Autofac;
using CheckConnectivity;
using Galsarel.App.Common;
using Galsarel.App.Common.CustomApp;
using Galsarel.App.LibPages.Commons.Enums;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Managers;
using Galsarel.App.LibPages.Navigation;
using Galsarel.App.LibPages.Service;
using Galsarel.App.LibPages.ViewModel;
using Galsarel.App.LibPages.Wizard;
using Galsarel.App.LibPages.Wizard.ViewModels;
using Galsarel.App.LibPages.XmlStoreData;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Wizard.ViewModels
{
    public class SelectProgramTypeViewModel : WizardViewModelBase
    {
        /// <summary>
        /// Setting either flag to true clears the other. Setting one to false leaves the other as
        /// it is, so both can end up false.
        /// </summary>
        private bool isDaily;
        private bool isWeekly;

        public SelectProgramTypeViewModel(INavigator navigator)
        {
            Navigator = navigator;

            NextCommand = new Command(Next, () => !IsOperationRunning);
            // Weekly is written to the shared data at construction, so it is the choice even if
            // the user never touches the options.
            WizardSharedData.ProgramType = WizardSelectedProgramType.Weekly;
            IsWeekly = true;
        }

        public ICommand NextCommand { get; set; }

        public bool IsDaily
        {
            set
            {
                isDaily = value;

                if (isDaily)
                {
                    IsWeekly = false;
                }

                OnPropertyChanged(nameof(IsDaily));
            }

            get => isDaily;
        }

        public bool IsWeekly
        {
            set
            {
                isWeekly = value;

                if (isWeekly)
                {
                    IsDaily = false;
                }

                OnPropertyChanged(nameof(IsWeekly));
            }

            get => isWeekly;
        }

        private void Next()
        {
            IsOperationRunning = true;
            // With neither option set, nothing is stored and the page stays open. Only
            // IsOperationRunning is reset.
            if (IsDaily || IsWeekly)
            {
                WizardSharedData.ProgramType = IsDaily ? WizardSelectedProgramType.Daily : WizardSelectedProgramType.Weekly;
                cPageMasterTypeContent view = Navigator.View<SelectProgramTypeViewModel>(this);
                view.OnFunctionResult(view.lcPagesType, enPageFunctionResult.cProgramTypeSelected , null);
            }

            SetToFalseIsOperationRunning(OperationDelay);
        }
    }
}
