/*
 * Fills the wizard summary from the program being edited and the shared wizard choices.
 * OnShowEvent splits the week into working and at-home days and takes one timeline for each group.
 * It then raises the changes itself, because those properties have plain private setters. Edit
 * puts the program editor in back mode for heating or cooling and opens the period editor. Next
 * checks the name, saves the edited provider and sends it with the current gateway id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Galsarel.App.Common;
using Galsarel.App.LibPages.Commons.Enums;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Managers;
using Galsarel.App.LibPages.Navigation;
using Galsarel.App.LibPages.ViewModel;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Wizard.ViewModels
{
    /// <summary>
    /// The wizard's last page: the new program's name and its days (working days, and the days at
    /// home when a weekly program has some). Edit opens the program's editor; Next saves the
    /// program under its name and asks for it to be sent to the thermostat.
    /// </summary>
    public class SummaryProgramViewModel : WizardViewModelBase
    {
        private string _programName;

        public SummaryProgramViewModel(INavigator navigator)
        {
            Navigator = navigator;
            EditCommand = new Command(Edit, () => !IsOperationRunning);
            NextCommand = new Command(Next, () => !IsOperationRunning);
        }

        public ICommand EditCommand { get; set; }

        public ICommand NextCommand { get; set; }

        public string ProgramName
        {
            get => _programName;
            set => SetProperty(ref _programName, value);
        }

        public string WorkingDaysLabelText { get; private set; }

        public IList<TimelineItem> WorkingDaysItems { get; private set; }

        public string WeekendLabelText { get; private set; }

        public IList<TimelineItem> WeekendItems { get; private set; }

        public bool WeekendTimelineVisible { get; private set; }

        /// <summary>
        /// Resolved through ProfileManager on every access and may be null. A null provider leaves
        /// the timelines null and makes Next send nothing.
        /// </summary>
        private static TimelineItemsDataProvider Provider => Bootstrapper.InstanceOf<ProfileManager>().EditProfileProvider;

        protected override void OnShowEvent()
        {
            base.OnShowEvent();
            ProgramName = string.IsNullOrEmpty(Provider?.ProgramName) ? AppResources.DEFAULT_NAME_PROGRAM : Provider.ProgramName;
            var days = System.Enum.GetValues(typeof(WeekDays)).Cast<WeekDays>().ToList();
            // Only a weekly program with an at-home map has at-home days. A day counts as at home
            // when its map entry is true.
            var atHome = WizardSharedData.ProgramType == WizardSelectedProgramType.Weekly && WizardSharedData.AtHomeWeekdays != null
                ? days.Where(d => WizardSharedData.AtHomeWeekdays.TryGetValue(d, out bool home) && home).ToList()
                : new List<WeekDays>();
            var working = days.Except(atHome).ToList();
            // With no at-home days, for example in a daily program, the label is the every-day
            // text and the second timeline is hidden. Otherwise the label joins the localized
            // names of the remaining days with commas.
            WorkingDaysLabelText = atHome.Count == 0 ? AppResources.WIZZARD_EVERY_DAY_LABEL : DayNames(working);
            // Each group shows the items of its first day only. A group with no days gets null.
            WorkingDaysItems = working.Count > 0 ? Provider?.ItemsForDay(working[0]) : null;
            // If every day is at home, no working days remain and the at-home timeline is hidden
            // as well.
            WeekendTimelineVisible = atHome.Count > 0 && working.Count > 0;
            WeekendLabelText = DayNames(atHome);
            WeekendItems = atHome.Count > 0 ? Provider?.ItemsForDay(atHome[0]) : null;
            foreach (var name in new[] { nameof(WorkingDaysLabelText), nameof(WorkingDaysItems), nameof(WeekendTimelineVisible), nameof(WeekendLabelText), nameof(WeekendItems) })
            {
                OnPropertyChanged(name);
            }
        }

        private static string DayNames(IEnumerable<WeekDays> days)
        {
            // Each day's enum name is used as the resource key for its localized name.
            return string.Join(", ", days.Select(d => AppResources.ResourceManager.GetString(d.ToString())));
        }

        private void Edit()
        {
            IsOperationRunning = true;
            // The heating flag is true only when the wizard's temperature program type is Heating.
            Bootstrapper.InstanceOf<EditProgramViewModel>().SetMode(EditProgramMode.BackMode, WizardSharedData.TemperatureProgramType == TemperatureProgramType.Heating);
            var view = Navigator.View<SummaryProgramViewModel>(this);
            view.OnFunctionResult(view.lcPagesType, enPageFunctionResult.EditPeriod, null);
            SetToFalseIsOperationRunning(OperationDelay);
        }

        private void Next()
        {
            IsOperationRunning = true;
            var view = Navigator.View<SummaryProgramViewModel>(this);
            // A blank or whitespace name shows an error for 2000 ms, and nothing is saved.
            if (string.IsNullOrWhiteSpace(ProgramName))
            {
                view.ShowError(AppResources.WIZARD_PROGRAMNAME_REQUIRED, 2000);
            }
            else if (Provider != null)
            {
                // The second argument is true only for a daily wizard program. The saved provider
                // itself goes into the send request.
                Provider.SaveAs(ProgramName, WizardSharedData.ProgramType == WizardSelectedProgramType.Daily);
                view.OnActRequest(view.lcPagesType, enPageRequestType.SendProgram, new Dictionary<string, object>
                {
                    { "TimelineItemsDataProvider", Provider },
                    { "GatewayId", cAppData.Instance.GatewayID }
                });
            }
            SetToFalseIsOperationRunning(OperationDelay);
        }
    }
}
