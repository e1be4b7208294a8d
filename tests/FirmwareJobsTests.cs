using System;
using System.Collections.Generic;
using System.Linq;
using Galsarel.App.AppManager.Thermostat;
using Galsarel.App.Common;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Thermostat.ViewModels;
using Rg.Plugins.Popup.Services;
using Thermostat;
using Xamarin.Forms;
using Xunit;

namespace Galsarel.Tests
{
    // The firmware jobs from the program's start: the seed's home cached, its thermostat (the stand-in)
    // offered firmware 2.0.0 over its 1.0.0.
    public class FirmwareJobsTests : JobTest, IDisposable
    {
        ThermostatDevice thermostat;

        public FirmwareJobsTests()
        {
            device.Dispose();
            thermostat = Thermostat("2.0.0");
        }

        public new void Dispose()
        {
            thermostat.Dispose();
            base.Dispose();
        }

        static ThermostatDevice Thermostat(string offered)
        {
            var started = new ThermostatDevice(new ThermostatSettings { NewFirmwareVersion = offered });
            started.Start();
            return started;
        }

        // The update page, opened as the thermostat's settings page opens it, once it offers the download.
        static void OpenUpdate()
        {
            StartLoggedIn(enPagesType.Dashboard);
            WaitFor(() => Detail.NavigationStack.LastOrDefault()?.BindingContext is ProgramModeViewModel vm && vm.InternalTemperature == 19.5m);
            Navigate(enPagesType.Settings);
            WaitFor(() => Detail.NavigationStack.Last().BindingContext is SettingsMainViewModel main && main.ThermostatList?.Count == 1);
            var home = (SettingsMainViewModel)Detail.NavigationStack.Last().BindingContext;
            Device.BeginInvokeOnMainThread(() => home.SelectedItem = home.ThermostatList[0]);
            WaitFor(() => Detail.NavigationStack.Last().BindingContext is SettingsThermostatViewModel vm && vm.DeviceCommand.CanExecute(null));
            var settings = (SettingsThermostatViewModel)Detail.NavigationStack.Last().BindingContext;
            Device.BeginInvokeOnMainThread(() => settings.DeviceCommand.Execute(null));
            WaitFor(() => Shown is cDeviceUpgrade && Says(AppResources.UPGRADE_NEW_FRW));
        }

        static void Click(string text)
            => Device.BeginInvokeOnMainThread(() => Tree(Shown).OfType<DefaultButton>().First(b => b.Text == text).SendClicked());

        static IEnumerable<string> Progress
            => PopupNavigation.Instance.PopupStack.ToArray().SelectMany(Tree).OfType<Label>().Select(l => l.Text).Where(t => t?.EndsWith("%") == true);

        [Fact]
        public void TheSideMenuShowsThatAnUpdateExists()
        {
            StartLoggedIn(enPagesType.Dashboard);

            WaitFor(() => (Main.Master.Icon as FileImageSource)?.File == "menuWarning.png");
        }

        [Fact]
        public void TheThermostatDownloadsInstallsAndRunsTheNewFirmware()
        {
            OpenUpdate();
            var seen = new HashSet<string>();

            Click(AppResources.UPGRADE_DWN_FRW.ToUpper());
            WaitFor(() => { seen.UnionWith(Progress); return Says(AppResources.UPGRADE_FRW_DOWNLOADED); });
            Assert.NotEmpty(seen);
            Assert.Contains(Tree(Shown).OfType<Button>(), b => b.Text == AppResources.RELEASE_NOTE + " v 2.0.0");

            Click(AppResources.UPGRADE_UPDATE.ToUpper());
            WaitFor(() => Says(AppResources.UPGRADE_FRW_OK));
            Assert.Equal("2.0.0", thermostat.Values("device_diagnostic")["application_firmware_version"]);
        }

        [Fact]
        public void AThermostatThatRefusesTheDownloadShowsTheError()
        {
            OpenUpdate();
            // Restarted meanwhile, it no longer offers the firmware.
            thermostat.Dispose();
            thermostat = Thermostat("");

            Click(AppResources.UPGRADE_DWN_FRW.ToUpper());
            WaitFor(() => Says(AppResources.UPGRADE_ERROR_NOT_DWN));
        }
    }
}
