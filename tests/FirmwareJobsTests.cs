using System;
using System.Collections.Generic;
using System.Linq;
using Galsarel.App.AppManager.Thermostat;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Localization;
using Rg.Plugins.Popup.Services;
using Thermostat;
using Xamarin.Forms;
using Xunit;

namespace Galsarel.Tests
{
    // The firmware jobs from the program's start: a saved login with the seed's home, its thermostat (the stand-in)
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

        // The update page, opened by the thermostat's settings' row, once it offers the download.
        static void OpenUpdate()
        {
            SettingsJobsTests.Home();
            Press(SettingsJobsTests.Thermostat().DeviceCommand);
            WaitFor(() => Shown is cDeviceUpgrade && Says(AppResources.UPGRADE_NEW_FRW));
        }

        /// <summary>
        /// First throws when no button on the shown page carries exactly this text.
        /// </summary>
        static void Click(string text) => Tap(Tree(Shown).OfType<DefaultButton>().First(b => b.Text == text));

        /// <summary>
        /// Copies the popup stack first, then yields the text of every label in it ending in %;
        /// null texts are skipped.
        /// </summary>
        static IEnumerable<string> Progress
            => PopupNavigation.Instance.PopupStack.ToArray().SelectMany(Tree).OfType<Label>().Select(l => l.Text).Where(t => t?.EndsWith("%") == true);

        [Fact]
        public void TheSideMenuShowsThatAnUpdateExists()
        {
            StartLoggedIn(AppResources.SWIPEMENU_HOME);

            WaitFor(() => (Main.Master.Icon as FileImageSource)?.File == "menuWarning.png");
        }

        [Fact]
        public void TheThermostatDownloadsInstallsAndRunsTheNewFirmware()
        {
            OpenUpdate();
            var seen = new HashSet<string>();

            Click(AppResources.UPGRADE_DWN_FRW.ToUpper());
            // Progress labels change between polls, so each poll adds what it sees; at least one
            // percentage must have shown by the time the download ends.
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

            // The page, opened while 2.0.0 was offered, still shows the download button.
            Click(AppResources.UPGRADE_DWN_FRW.ToUpper());
            WaitFor(() => Says(AppResources.UPGRADE_ERROR_NOT_DWN));
        }
    }
}
