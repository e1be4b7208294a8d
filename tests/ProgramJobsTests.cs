using System;
using System.Linq;
using System.Xml.Linq;
using Galsarel.App.Common;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Enums;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Wizard.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace Galsarel.Tests
{
    // The program jobs from the program's start: the side menu's Program entry opens the thermostat's
    // programs, read from the thermostat stand-in, which also holds a program of the user's ("Work").
    public class ProgramJobsTests : JobTest
    {
        const string Work = "device_program_profile_1.xml";
        ThermostatProgramsViewModel list;
        ThermostatProgramsItem thermostat;

        void Start()
        {
            device[Work] = device["device_program_profile_0.xml"].Replace("_0.", "_1.").Replace("<number>0", "<number>1").Replace("Default", "Work").Replace("<monday><slot id=\"0\" preset=\"DAY\" time=\"06:00", "<monday><slot id=\"0\" preset=\"DAY\" time=\"07:00");
            // A saved login keeps its user at the start: the programs' folder is the user's.
            cAppDataLogin.Instance.User = "user@example.com";
            cAppDataLogin.SaveAppData(cAppDataLogin.Instance);
            StartLoggedIn(enPagesType.Program);
            list = Top<ThermostatProgramsViewModel>();
            WaitFor(() => list.Thermostats?.FirstOrDefault()?.IsConnected == true);
            thermostat = list.Thermostats[0];
            if (!thermostat.IsExpanded)
                Run(list.ExpandThermostatCommand, thermostat);
            WaitFor(() => Programs().Contains("Work"));
        }

        static void Run(System.Windows.Input.ICommand command, object parameter = null) => Device.BeginInvokeOnMainThread(() => command.Execute(parameter));

        string[] Programs() => thermostat.ThermostatPrograms?.Select(p => p.Title).ToArray() ?? new string[0];

        [Fact]
        public void TheChosenProgramBecomesTheThermostatsActiveOne()
        {
            Start();
            ProfileProgramTimeline work = thermostat.ThermostatPrograms.First(p => p.Title == "Work");
            work.IsSelected = true;

            Run(list.SelectCommand);
            WaitFor(() => device.Values("device_state")["program_number"] == "1");
        }

        [Fact]
        public void ADeletedProgramLeavesTheThermostatAndTheList()
        {
            Start();

            Run(list.DeleteCommand, thermostat.ThermostatPrograms.First(p => p.Title == "Work"));
            WaitFor(() => device[Work] == null && !Programs().Contains("Work"));
        }

        [Fact]
        public void NewComfortTemperaturesReachTheThermostat()
        {
            Start();
            Run(list.ProgramSettingsCommand);
            var presets = Top<ResetTemperatureViewModel>();
            WaitFor(() => presets.SelectedHomeTemperature == 20m);
            presets.SelectedHomeTemperature = 21.5m;
            Run(presets.NextCommand);
            WaitFor(() => presets.SelectedHomeTemperature == 24m);
            presets.SelectedNightTemperature = 25m;

            Run(presets.NextCommand);
            WaitFor(() => device["device_configuration.xml"].Contains("<heating_day_temperature>21.5") && device["device_configuration.xml"].Contains("<cooling_night_temperature>25.0"));
            Top<ThermostatProgramsViewModel>();
        }

        [Fact]
        public void TheWizardsProgramReachesTheThermostat()
        {
            Start();
            Run(list.AddProgramCommand);
            Run(Top<StartWizardNewProgramsViewModel>().StartWizardCommand);
            Run(Top<SelectProgramTypeViewModel>().NextCommand);
            Run(Top<SetWakeUpTimeViewModel>().NextCommand);
            Run(Top<SetAwayTimeViewModel>().NextCommand);
            var days = Top<SetWeekDaysViewModel>();
            days.Days.Last().AtHome = true;
            Run(days.NextCommand);
            Run(Top<SetTemperatureProgramViewModel>().NextCommand);
            var summary = Top<SummaryProgramViewModel>();
            summary.ProgramName = "Holiday";

            Run(summary.NextCommand);
            WaitFor(() => device["device_program_profile_2.xml"]?.Contains("Holiday") == true);
            WaitFor(() => device.Values("device_state")["program_number"] == "2" && Says(AppResources.OPERATION_COMPLETED));
        }

        // The edit page of the user's program, opened from the list.
        EditProgramViewModel Edit()
        {
            Run(list.EditCommand, thermostat.ThermostatPrograms.First(p => p.Title == "Work"));
            return Top<EditProgramViewModel>();
        }

        string FirstSlot(string day) => XDocument.Parse(device[Work]).Descendants(day).Single().Elements("slot").First().Attribute("time").Value;

        [Fact]
        public void MondayCopiedToSundayReachesTheThermostat()
        {
            Start();
            var edit = Edit();
            var days = Tree(Shown).OfType<DayProgramListView>().Single();
            Device.BeginInvokeOnMainThread(() => days.CopyClicked(edit.ThermostatPrograms[0]));
            WaitFor(() => edit.ThermostatProgramsColor != Color.Transparent);
            edit.ThermostatPrograms.Single(p => p.Day == WeekDays.Sunday).IsChecked = true;
            Run(edit.ConfirmCommand);
            WaitFor(() => edit.ThermostatProgramsColor == Color.Transparent);

            Run(edit.ConfirmCommand);
            WaitFor(() => FirstSlot("sunday") == "07:00");
        }

        [Fact]
        public void AnAwaySlotAddedToMondayReachesTheThermostat()
        {
            Start();
            var edit = Edit();
            edit.SelectedThermostatProgram = edit.ThermostatPrograms[0];
            Run(edit.EditCommand);
            Run(Top<EditDayViewModel>().AddTimeSlotCommand, null);
            var slot = Top<AddTimeSlotViewModel>();
            (slot.HomeSelected, slot.SelectedStartTime, slot.SelectedEndTime) = (true, new TimeSpan(8, 0, 0), new TimeSpan(9, 0, 0));
            Run(slot.ConfirmCommand);
            WaitFor(() => slot.ErrorText == AppResources.WIZARD_ADD_PRESET_ALREADY_EXISTS);
            (slot.AwaySelected, slot.SelectedStartTime, slot.SelectedEndTime) = (true, new TimeSpan(12, 0, 0), new TimeSpan(14, 0, 0));
            Run(slot.ConfirmCommand);
            Top<EditDayViewModel>();
            Device.BeginInvokeOnMainThread(() => Detail.PopAsync());
            Top<EditProgramViewModel>();

            Run(edit.ConfirmCommand);
            WaitFor(() => XDocument.Parse(device[Work]).Descendants("monday").Single().Elements("slot").Any(e => (string)e.Attribute("time") == "12:00" && (string)e.Attribute("preset") == "AWAY"));
        }
    }
}
