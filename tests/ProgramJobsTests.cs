/*
 * Tests the thermostat program jobs, starting logged in on the programs list. Start first writes a
 * second program file into the device from profile 0 by text replacement: suffix 1, number 1, name
 * Work, and Monday's first DAY slot at 07:00 instead of 06:00. It then opens the list, expands the
 * first thermostat and keeps its view model in the list field. Helpers find program rows by their
 * toggle's text, tap row icons by image file name, and drive the new-program wizard and the edit
 * page. The tests check the device's files and state values for the result.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Galsarel.App.Common;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Controls.Buttons;
using Galsarel.App.LibPages.Commons.Enums;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Wizard.ViewModels;
using Galsarel.App.LibPages.XmlStoreData;
using Xamarin.Forms;
using Xunit;
using static Galsarel.Tests.ControlJobsTests;

namespace Galsarel.Tests
{
    // The program jobs from the program's start: the side menu's Program opens the thermostat's
    // programs, read from the thermostat stand-in, which also holds a program of the user's ("Work").
    public class ProgramJobsTests : JobTest
    {
        const string Work = "device_program_profile_1.xml";
        ThermostatProgramsViewModel list;

        void Start()
        {
            // Every Replace is textual. If profile 0 lacks a searched fragment, that Replace
            // changes nothing and the copy keeps profile 0's value, for example its 06:00 Monday
            // start.
            device[Work] = device["device_program_profile_0.xml"].Replace("_0.", "_1.").Replace("<number>0", "<number>1").Replace("Default", "Work").Replace("<monday><slot id=\"0\" preset=\"DAY\" time=\"06:00", "<monday><slot id=\"0\" preset=\"DAY\" time=\"07:00");
            StartLoggedIn(AppResources.SWIPEMENU_PROGRAM);
            list = Top<ThermostatProgramsViewModel>();
            // Indexing Thermostats[0] below relies on this wait, which requires a first connected
            // thermostat and an expand command that can run.
            WaitFor(() => list.Thermostats?.FirstOrDefault()?.IsConnected == true && list.ExpandThermostatCommand.CanExecute(null));
            // The header is pressed only when the thermostat is collapsed, so the rows are shown
            // either way.
            if (!list.Thermostats[0].IsExpanded)
                Press(e => e is DefaultButton b && b.Text == list.Thermostats[0].Header);
            WaitFor(() => Programs().Contains("Work"));
            WhenFree(list);
        }

        // The program rows shown: each row's choice button bears its program's name.
        static string[] Programs() => Ui(() => Tree(Shown).OfType<ToggleButton>().Where(t => t.BindingContext is ProfileProgramTimeline).Select(t => t.Text).ToArray());

        /// <summary>
        /// First throws when no row has that name, and the cast throws if the toggle's parent is
        /// not a Grid.
        /// </summary>
        static Grid Row(string program) => Ui(() => (Grid)Tree(Shown).OfType<ToggleButton>().First(t => t.BindingContext is ProfileProgramTimeline && t.Text == program).Parent);

        // A row's icon (edit, delete, copy) tapped.
        static void Icon(View row, string source) => Tap(Ui(() => Tree(row).OfType<App.LibPages.ImageButton>().First(i => i.Source.File == source)));

        [Fact]
        public void TheChosenProgramBecomesTheThermostatsActiveOne()
        {
            Start();

            Tap(Row("Work"));
            // 1 is the number Start gave the Work program.
            WaitFor(() => device.Values("device_state")["program_number"] == "1");
        }

        [Fact]
        public void ADeletedProgramLeavesTheThermostatAndTheList()
        {
            Start();
            // The basket icon asks for confirmation, which is answered with the upper-cased delete
            // text.
            Icon(Row("Work"), "img_basket.png");

            Answer(AppResources.CONFIRM_DELETE.ToUpper());
            // A null file means the device no longer has the Work program, and the list must drop
            // its row as well.
            WaitFor(() => device[Work] == null && !Programs().Contains("Work"));
        }

        [Fact]
        public void NewComfortTemperaturesReachTheThermostat()
        {
            Start();
            Press(e => e is DefaultButton b && b.Text == AppResources.RESET_TEMPERATURE);
            var presets = Top<ResetTemperatureViewModel>();
            // The day temperature is read first, then moved from the shown 20.0 to 21 and 5,
            // giving 21.5.
            WaitFor(() => presets.SelectedHomeTemperature == 20m);
            Choose("20.0", Temperature("21", "5"));
            WaitFor(() => presets.SelectedHomeTemperature == 21.5m);
            // Next moves to the second temperature: shown as 26.0, changed to 25 and 0.
            Press("_btnNext");
            WaitFor(() => presets.SelectedNightTemperature == 26m);
            Choose("26.0", Temperature("25", "0"));
            WaitFor(() => presets.SelectedNightTemperature == 25m);
            // The page (its view's own busy flag, beside its view model's) takes a Next a second after the last one.
            System.Threading.Thread.Sleep(1000);

            Press("_btnNext");
            // The two values land in the heating day and cooling night fields of the configuration
            // file.
            WaitFor(() => device["device_configuration.xml"].Contains("<heating_day_temperature>21.5") && device["device_configuration.xml"].Contains("<cooling_night_temperature>25.0"));
            // The programs list's view model is expected back on top after the save.
            Top<ThermostatProgramsViewModel>();
        }

        // The wizard from the list to its temperatures' step: the default times, Sunday at home.
        SetTemperatureProgramViewModel Wizard()
        {
            Press(e => e is DefaultButton b && b.Text == AppResources.NEW_PROGRAM_INFO);
            Press(Top<StartWizardNewProgramsViewModel>().StartWizardCommand);
            Press(Top<SelectProgramTypeViewModel>().NextCommand);
            Press(Top<SetWakeUpTimeViewModel>().NextCommand);
            Press(Top<SetAwayTimeViewModel>().NextCommand);
            var days = Top<SetWeekDaysViewModel>();
            // Every Switch's context is cast to AtHomeDay, so any switch bound to something else
            // throws InvalidCastException. Single throws unless exactly one switch is Sunday's.
            Ui(() => Tree(Shown).OfType<Switch>().Single(s => ((SetWeekDaysViewModel.AtHomeDay)s.BindingContext).Day == WeekDays.Sunday).IsToggled = true);
            Press(days.NextCommand);
            return Top<SetTemperatureProgramViewModel>();
        }

        // The wizard's program is saved to the thermostat and made its active one; the program list shows again.
        [Fact]
        public void TheWizardsProgramReachesTheThermostat()
        {
            Start();
            // Next accepts the wizard's default temperatures and leads to the summary.
            Press(Wizard().NextCommand);
            var summary = Top<SummaryProgramViewModel>();
            Type("myProgram", "Holiday");

            Press(summary.NextCommand);
            // Profiles 0 and 1 already exist, so the new program is saved as profile 2 and bears
            // the typed name.
            WaitFor(() => device["device_program_profile_2.xml"]?.Contains("Holiday") == true);
            // The new program's number 2 also becomes the device's active program.
            WaitFor(() => device.Values("device_state")["program_number"] == "2" && Says(AppResources.OPERATION_COMPLETED));
            Top<ThermostatProgramsViewModel>();
        }

        [Fact]
        public void RefusedTemperaturesLeaveTheOldOnes()
        {
            Start();
            var presets = Wizard();
            WaitFor(() => presets.HeatHomeTemperature == 20m);
            Choose("20.0", Temperature("21", "5"));
            WaitFor(() => presets.HeatHomeTemperature == 21.5m);
            // The refusal is set only after the temperatures are chosen, so just the save meets
            // it.
            device.Refusal = "400";

            Press(presets.NextCommand);
            WaitFor(() => Popups.OfType<Label>().Any(l => l.Text == AppResources.GENERIC_ERROR));
            // The heating day temperature read back from the configuration is still the original
            // 20.0.
            Assert.Equal("20.0", new ThermostatConfigurationProvider(cAppDataLogin.Instance.User, 2, 3).Heating_day_temperature);
        }

        // The edit page's row of a day.
        static View Day(WeekDays day) => Ui(() => ((ITemplatedItemsView<Cell>)Tree(Shown).OfType<DayProgramListView>().Single()).TemplatedItems.Cast<ViewCell>().First(c => ((ProgramTimeline)c.BindingContext).Day == day).View);

        // The summary's Edit lists the wizard's days, whose edits reach the thermostat with the program.
        [Fact]
        public void TheWizardsSummaryEditsTheNewProgramsDays()
        {
            Start();
            Press(Wizard().NextCommand);
            Press(Top<SummaryProgramViewModel>().EditCommand);
            var edit = Top<EditProgramViewModel>();
            // The edit page is ready once all seven weekdays are listed.
            WaitFor(() => edit.ThermostatPrograms?.Count == 7);
            CopyMondayToSundayAndSave(edit);
            // The pattern test guards against the file not existing yet. The wait ends when
            // Sunday's slots equal Monday's.
            WaitFor(() => device["device_program_profile_2.xml"] is string saved && Slots(saved, "sunday") == Slots(saved, "monday"));
        }

        // On the edit page: Monday's copy icon, Sunday ticked, the copy confirmed, then the program saved.
        void CopyMondayToSundayAndSave(EditProgramViewModel edit)
        {
            Icon(Day(WeekDays.Monday), "copy.png");
            // A non-transparent colour marks the copy mode that the copy icon starts.
            WaitFor(() => edit.ThermostatProgramsColor != Color.Transparent);
            Tap(Ui(() => Tree(Day(WeekDays.Sunday)).OfType<ToggleButton>().Single()));
            // In copy mode, cmdOk confirms the copy. The page then leaves copy mode and the
            // confirm command becomes runnable.
            Press("cmdOk");
            WaitFor(() => edit.ThermostatProgramsColor == Color.Transparent && edit.ConfirmCommand.CanExecute(null));
            // The same cmdOk pressed outside copy mode saves the program.
            Press("cmdOk");
        }

        /// <summary>
        /// Each slot becomes preset@time, joined with spaces, for example "DAY@07:00 …". Single
        /// throws unless the day element appears exactly once.
        /// </summary>
        static string Slots(string program, string day) => string.Join(" ", XDocument.Parse(program).Descendants(day).Single().Elements("slot").Select(e => (string)e.Attribute("preset") + "@" + (string)e.Attribute("time")));

        // The edit page of the user's program, opened from its row in the list.
        EditProgramViewModel Edit()
        {
            Icon(Row("Work"), "icon_edit.png");
            return Top<EditProgramViewModel>();
        }

        [Fact]
        public void MondayCopiedToSundayReachesTheThermostat()
        {
            Start();
            var edit = Edit();
            CopyMondayToSundayAndSave(edit);
            // Work's Monday starts at 07:00, so Sunday must now show the same slots.
            WaitFor(() => Slots(device[Work], "sunday") == Slots(device[Work], "monday"));
        }

        // A slot's time chosen on its time button's picker.
        static void Time(int button, string hour, string minute)
            => Choose(Ui(() => Tree(Shown).OfType<TimeButton>().ElementAt(button)), new ObservableCollection<object> { hour, ":", minute });

        [Fact]
        public void AnAwaySlotAddedToMondayReachesTheThermostat()
        {
            Start();
            var edit = Edit();
            Icon(Day(WeekDays.Monday), "program_edit.png");
            Press(Top<EditDayViewModel>().AddTimeSlotCommand);
            var slot = Top<AddTimeSlotViewModel>();
            // An 08:00–09:00 slot at home temperature is tried first.
            Tap(Ui(() => Tree(Shown).OfType<ToggleButton>().First(t => t.Text == slot.HomeTempValue)));
            Time(0, "08", "00");
            Time(1, "09", "00");
            WaitFor(() => slot.HomeSelected && slot.SelectedEndTime.Hours == 9);
            Press(slot.ConfirmCommand);
            // The page refuses it with the error that such a preset already exists.
            WaitFor(() => slot.ErrorText == AppResources.WIZARD_ADD_PRESET_ALREADY_EXISTS);
            // Switching to the away temperature and 12:00–14:00 lets the confirm command run.
            Tap(Ui(() => Tree(Shown).OfType<ToggleButton>().First(t => t.Text == slot.AwayTempValue)));
            Time(0, "12", "00");
            Time(1, "14", "00");
            WaitFor(() => slot.AwaySelected && slot.SelectedEndTime.Hours == 14 && slot.ConfirmCommand.CanExecute(null));
            Press(slot.ConfirmCommand);
            Top<EditDayViewModel>();
            // The back button leaves the day page for the program's edit page, where cmdOk saves.
            Ui(() => Main.SendBackButtonPressed());
            Top<EditProgramViewModel>();

            Press("cmdOk");
            WaitFor(() => Slots(device[Work], "monday").Contains("AWAY@12:00"));
        }
    }
}
