using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Galsarel.App.Common;
using Galsarel.App.LibPages.Commons.Enums;
using Galsarel.App.LibPages.Navigation;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Wizard.ViewModels
{
    /// <summary>
    /// The weekly wizard's step for the days spent at home (no away time): Saturday and Sunday to
    /// begin with. Next keeps them for the daily programs (made at the temperatures' step) and goes on to it.
    /// </summary>
    public class SetWeekDaysViewModel : WizardViewModelBase
    {
        public SetWeekDaysViewModel(INavigator navigator)
        {
            Navigator = navigator;
            NextCommand = new Command(Next, () => !IsOperationRunning);
            BackCommand = new Command(Back, () => !IsOperationRunning);
            Days = System.Enum.GetValues(typeof(WeekDays)).Cast<WeekDays>()
                .Select(day => new AtHomeDay { Day = day, AtHome = day == WeekDays.Saturday || day == WeekDays.Sunday }).ToList();
        }

        public ICommand NextCommand { get; set; }

        public ICommand BackCommand { get; set; }

        public List<AtHomeDay> Days { get; }

        protected override void OnShowEvent()
        {
            base.OnShowEvent();
            // A day list kept from an earlier run of the wizard shows again.
            foreach (var day in Days.Where(d => WizardSharedData.AtHomeWeekdays != null && WizardSharedData.AtHomeWeekdays.ContainsKey(d.Day)))
            {
                day.AtHome = WizardSharedData.AtHomeWeekdays[day.Day];
            }
        }

        private void Next()
        {
            IsOperationRunning = true;
            WizardSharedData.AtHomeWeekdays = Days.ToDictionary(d => d.Day, d => d.AtHome);
            var view = Navigator.View<SetWeekDaysViewModel>(this);
            view.OnFunctionResult(view.lcPagesType, enPageFunctionResult.WeekDaysRequested, null);
            SetToFalseIsOperationRunning(OperationDelay);
        }

        private void Back()
        {
            IsOperationRunning = true;
            var view = Navigator.View<SetWeekDaysViewModel>(this);
            view.OnFunctionResult(view.lcPagesType, enPageFunctionResult.ResumeRequested, null);
            SetToFalseIsOperationRunning(OperationDelay);
        }

        /// <summary>
        /// A day of the week and whether it is spent at home.
        /// </summary>
        public class AtHomeDay : System.ComponentModel.INotifyPropertyChanged
        {
            private bool _atHome;

            public WeekDays Day { get; set; }

            public bool AtHome
            {
                get => _atHome;
                set
                {
                    _atHome = value;
                    PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(AtHome)));
                }
            }

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        }
    }
}
