/*
 * Lets a wizard step pick a wake-up time and a go-to-bed time and hands both to the shared wizard
 * data. Each TimeSpan setter copies the value into WizardSharedData and splits it into two-digit
 * hour and minute strings for display. Hour 0 is shown as "24" when the matching midnight flag is
 * set. Next accepts the pair only when wake-up is earlier than go-to-bed, and both commands report
 * to the view through OnFunctionResult.
 */
using System;
using System.Windows.Input;
using Galsarel.App.Common;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Navigation;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Wizard.ViewModels
{
    public class SetWakeUpTimeViewModel : WizardViewModelBase
    {
        #region PROPERITES & VARIABLES

        public ICommand NextCommand { get; set; }
        public ICommand BackCommand { get; set; }

        TimeSpan selectedStartTime;
        string pageErrorText;

        /// <summary>
        /// Error text shown on the page. Setting an equal value raises no change notification, and
        /// Next clears the text before validating.
        /// </summary>
        public string PageErrorText
        {
            get { return pageErrorText; }
            set
            {
                if (pageErrorText == value)
                {
                    return;
                }

                pageErrorText = value;
                this.OnPropertyChanged("PageErrorText");
            }
        }

        /// <summary>
        /// Wakeup is written on every set, even an unchanged one. The display strings and change
        /// notification update only when the value differs from the stored one, which starts as
        /// TimeSpan.Zero. StartTimeMidnight is read at set time, so it must be set first to affect
        /// the hour text. For example, 00:30 with the flag set shows "24" and "30", and 07:05 shows
        /// "07" and "05".
        /// </summary>
        public TimeSpan SelectedStartTime
        {
            get { return selectedStartTime; }
            set
            {                
                WizardSharedData.Wakeup = value;
                if (selectedStartTime != value)
                {
                    selectedStartTime = value;

                    WizardSharedData.Wakeup = selectedStartTime;

                    if (string.Equals(selectedStartTime.Hours.ToString("#00"), "00") && StartTimeMidnight)
                        SelectedStartHour = "24";
                    else
                        SelectedStartHour = SelectedStartTime.Hours.ToString("#00");

                    SelectedStartMinute = SelectedStartTime.Minutes.ToString("#00");

                    OnPropertyChanged("SelectedStartTime");
                }
            }
        }

        string _selectedStartMinute;
        public string SelectedStartMinute
        {
            get { return _selectedStartMinute; }
            set
            {
                _selectedStartMinute = value;
                OnPropertyChanged("SelectedStartMinute");
            }
        }

        string _selectedStartHour;
        public string SelectedStartHour
        {
            get { return _selectedStartHour; }
            set
            {
                _selectedStartHour = value;
                OnPropertyChanged("SelectedStartHour");
            }
        }

        public bool StartTimeMidnight { get; set; }

        TimeSpan selectedEndTime;
        /// <summary>
        /// Unlike the start setter, Gotobed is written only when the value changes.
        /// </summary>
        public TimeSpan SelectedEndTime
        {
            get { return selectedEndTime; }
            set
            {
                if (selectedEndTime != value)
                {
                    WizardSharedData.Gotobed = value;
                    selectedEndTime = value;

                    if (string.Equals(selectedEndTime.Hours.ToString("#00"), "00") && EndTimeMidnight)
                        SelectedEndHour = "24";
                    else
                        SelectedEndHour = SelectedEndTime.Hours.ToString("#00");

                    SelectedEndMinute = SelectedEndTime.Minutes.ToString("#00");

                    WizardSharedData.Gotobed = value;

                    OnPropertyChanged("SelectedEndTime");
                }
            }
        }

        string _selectedEndMinute;
        public string SelectedEndMinute
        {
            get { return _selectedEndMinute; }
            set
            {
                _selectedEndMinute = value;
                OnPropertyChanged("SelectedEndMinute");
            }
        }

        string _selectedEndHour;
        public string SelectedEndHour
        {
            get { return _selectedEndHour; }
            set
            {
                _selectedEndHour = value;
                OnPropertyChanged("SelectedEndHour");
            }
        }

        public bool EndTimeMidnight { get; set; }

        #endregion

        #region CONSTRUCTOR

        public SetWakeUpTimeViewModel(INavigator navigator)
        {
            Navigator = navigator;

            NextCommand = new Command(Next, () => !IsOperationRunning);
            BackCommand = new Command(Back, () => !IsOperationRunning);

            // End is set before start. Both setters copy the value into WizardSharedData, so the
            // shared data already holds the defaults when construction finishes.
            SelectedEndTime = DefaultValues.WakeUpEndTime;
            SelectedStartTime = DefaultValues.WakeUpStartTime;
        }

        #endregion

        #region OVERRIDES

        #endregion

        #region METHODS

        /// <summary>
        /// A start equal to or later than the end is rejected, for example 07:00 to 07:00. The
        /// check compares TimeSpan values, not the displayed hour text, so an hour shown as "24"
        /// counts as its real TimeSpan value.
        /// </summary>
        public void Next()
        {
            IsOperationRunning = true;
            PageErrorText = string.Empty;

            if (SelectedStartTime >= SelectedEndTime)
            {
                PageErrorText = AppResources.WIZARD_DAILY_WAKEUP_GREATER_THAN_GOBED;

                SetToFalseIsOperationRunning(OperationDelay);

                return;
            }

            // AtHomeWeekdays is reset to null on each accepted Next, before the view is told to
            // move on.
            WizardSharedData.AtHomeWeekdays = null;
            var tappedView = Navigator.View<SetWakeUpTimeViewModel>(this);
            tappedView.OnFunctionResult(
                tappedView.lcPagesType,
                enPageFunctionResult.NextPressed,
                null);

            SetToFalseIsOperationRunning(OperationDelay);
        }

        /// <summary>
        /// Reports BackPressed without validating or changing the shared data.
        /// </summary>
        public void Back()
        {
            IsOperationRunning = true;
            
            var tappedView = Navigator.View<SetWakeUpTimeViewModel>(this);
            tappedView.OnFunctionResult(
                tappedView.lcPagesType,
                enPageFunctionResult.BackPressed,
                null);

            SetToFalseIsOperationRunning(OperationDelay);
        }

        #endregion
    }
}
