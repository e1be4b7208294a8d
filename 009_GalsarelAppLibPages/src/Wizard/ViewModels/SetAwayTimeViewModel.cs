/*
 * Collects the times the user leaves home and comes back for the program wizard. It starts from
 * the stored Away and Day preset times, or from defaults when none are stored. Each time setter
 * writes WizardSharedData and updates the hour and minute strings shown on screen. Next checks the
 * times against the wake-up and bedtime values already in WizardSharedData. A valid weekly program
 * goes on to the leaving profile. A daily program goes to the profile name page or to the summary,
 * depending on ProfileManager.
 */
using System;
using System.ComponentModel;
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
    public class SetAwayTimeViewModel : WizardViewModelBase
    {
        private TimeSpan selectedStartTime;
        private TimeSpan selectedEndTime;
        private string pageErrorText;

        private string _selectedStartMinute;
        private string _selectedStartHour;
        private string _selectedEndMinute;
        private string _selectedEndHour;

        /// <summary>
        /// StartTimeMidnight and EndTimeMidnight are still false here, so the times loaded at
        /// construction never show as "24".
        /// </summary>
        public SetAwayTimeViewModel(INavigator navigator)
        {
            Navigator = navigator;

            NextCommand = new Command(Next, () => !IsOperationRunning);
            BackCommand = new Command(Back, () => !IsOperationRunning);
            TemperaturePresetProvider presetProvider = new TemperaturePresetProvider();

            // The return time is the stored Day preset time and the leave time is the stored Away
            // time. A missing value falls back to DefaultValues.
            TimeSpan? endTime = presetProvider.GetTime(TemperaturePresetType.Day);

            if (endTime.HasValue)
            {
                SelectedEndTime = (TimeSpan)endTime;
            }
            else
            {
                SelectedEndTime = DefaultValues.HomeEndTime;
            }

            TimeSpan? startTime = presetProvider.GetTime(TemperaturePresetType.Away);

            if (startTime.HasValue)
            {
                SelectedStartTime = (TimeSpan)startTime;
            }
            else
            {
                SelectedStartTime = DefaultValues.HomeStartTime;
            }
        }

        public ICommand NextCommand { get; set; }

        public ICommand BackCommand { get; set; }

        /// <summary>
        /// Skips the change notice when the value is the same. Next clears the text first, so the
        /// same error raised twice still notifies the view.
        /// </summary>
        public string PageErrorText
        {
            get => pageErrorText;
            set
            {
                if (pageErrorText == value)
                {
                    return;
                }

                pageErrorText = value;
                OnPropertyChanged(nameof(PageErrorText));
            }
        }

        /// <summary>
        /// WizardSharedData.Away is written before the equality check, so the shared data is
        /// updated even when the value has not changed.
        /// </summary>
        public TimeSpan SelectedStartTime
        {
            get => selectedStartTime;
            set
            {
                WizardSharedData.Away = value;

                if (selectedStartTime == value)
                {
                    return;
                }

                selectedStartTime = value;

                // An hour of 0 shows as "24" when StartTimeMidnight is set, so the flag must be
                // set before the time is assigned. The format "#00" pads to two digits, so 7
                // becomes "07".
                if (string.Equals(selectedStartTime.Hours.ToString("#00"), "00") && StartTimeMidnight)
                {
                    SelectedStartHour = "24";
                }
                else
                {
                    SelectedStartHour = SelectedStartTime.Hours.ToString("#00");
                }

                SelectedStartMinute = SelectedStartTime.Minutes.ToString("#00");
                OnPropertyChanged(nameof(SelectedStartTime));
            }
        }

        public string SelectedStartMinute
        {
            get => _selectedStartMinute; 
            set
            {
                _selectedStartMinute = value;
                OnPropertyChanged(nameof(SelectedStartMinute));
            }
        }

        public string SelectedStartHour
        {
            get => _selectedStartHour; 
            set
            {
                _selectedStartHour = value;
                OnPropertyChanged(nameof(SelectedStartHour));
            }
        }

        public bool StartTimeMidnight { get; set; }

        public TimeSpan SelectedEndTime
        {
            get => selectedEndTime;
            set
            {
                // This mirrors SelectedStartTime: BackHome is updated first, and 0 hours shows as
                // "24" when EndTimeMidnight is set.
                WizardSharedData.BackHome = value;
                if (selectedEndTime == value)
                {
                    return;
                }

                selectedEndTime = value;

                if (string.Equals(selectedEndTime.Hours.ToString("#00"), "00") && EndTimeMidnight)
                {
                    SelectedEndHour = "24";
                }
                else
                {
                    SelectedEndHour = SelectedEndTime.Hours.ToString("#00");
                }

                SelectedEndMinute = SelectedEndTime.Minutes.ToString("#00");
                OnPropertyChanged(nameof(SelectedEndTime));
            }
        }

        public string SelectedEndMinute
        {
            get => _selectedEndMinute;
            set
            {
                _selectedEndMinute = value;
                OnPropertyChanged(nameof(SelectedEndMinute));
            }
        }

        public string SelectedEndHour
        {
            get => _selectedEndHour;
            set
            {
                _selectedEndHour = value;
                OnPropertyChanged(nameof(SelectedEndHour));
            }
        }

        public bool EndTimeMidnight { get; set; }

        /// <summary>
        /// The time window must fall strictly inside the day. Wakeup must be before leave, leave
        /// before return, and return before Gotobed. With wakeup 07:00, leave 08:30, return 17:00
        /// and bed 22:30 the check passes. A leave time of 07:00 fails as not later than wakeup.
        /// </summary>
        public void Next()
        {
            IsOperationRunning = true;
            PageErrorText = string.Empty;
            if (SelectedStartTime >= SelectedEndTime
                || SelectedStartTime <= WizardSharedData.Wakeup
                || SelectedEndTime >= WizardSharedData.Gotobed)
            {
                // When several rules fail, the first one in this order supplies the message. Leave
                // not before return outranks the wakeup rule, and the wakeup rule outranks the
                // bedtime rule.
                PageErrorText = SelectedStartTime >= SelectedEndTime
                    ? AppResources.WIZARD_DAILY_RETURN_GREATER_THAN_LEAVE
                    : SelectedStartTime <= WizardSharedData.Wakeup
                        ? AppResources.WIZARD_DAILY_WAKEUP_GREATER_THAN_LEAVE
                        : SelectedEndTime >= WizardSharedData.Gotobed
                            ? AppResources.WIZARD_DAILY_RETURN_GREATER_THAN_GOBED
                            : string.Empty;
            }
            else if (WizardSharedData.ProgramType == WizardSelectedProgramType.Weekly)
            {
                cPageMasterTypeContent view = Navigator.View<SetAwayTimeViewModel>(this);

                view.OnFunctionResult(view.lcPagesType, enPageFunctionResult.cLeavingProfile , null);
            }
            else
            {
                CheckNextPageSummary();
            }

            SetToFalseIsOperationRunning(OperationDelay);
        }

        /// <summary>
        /// An EditProfileId of 1 leads to the profile name page. Any other profile first gets its
        /// daily programs built from WizardSharedData, then goes to the summary.
        /// </summary>
        private void CheckNextPageSummary()
        {
            cPageMasterTypeContent view = Navigator.View<SetAwayTimeViewModel>(this);

            ProfileManager profileManager =
                Bootstrapper.Instance.Container.Resolve<ProfileManager>();
            if (profileManager.EditProfileId == 1)
            {
                view.OnFunctionResult(view.lcPagesType, enPageFunctionResult.cProfileName , null);
            }
            else
            {
                // Avoid duplicate entries into xml file while switching between profiles
                profileManager.EditProfileProvider.CreateDailyPrograms(WizardSharedData);

                view.OnFunctionResult(view.lcPagesType, enPageFunctionResult.cSummaryProfile , null);
            }
        }

        /// <summary>
        /// Reports a back click for this page and uses the same running guard as Next.
        /// </summary>
        public void Back()
        {
            IsOperationRunning = true;
            cPageMasterTypeContent view = Navigator.View<SetAwayTimeViewModel>(this);
            view.OnFunctionResult(view.lcPagesType, enPageFunctionResult.cBackClick , null);
            SetToFalseIsOperationRunning(OperationDelay);
        }
    }
}
