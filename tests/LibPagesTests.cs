/*
 * Round-trips the app's stored XML. A week's program is written as a profile and read back through
 * the profile manager, and a thermostat configuration is saved, reloaded and used to build a
 * default daily program. Both tests share the one profiles folder ProfilesPath gives for plant 3
 * and gateway 7.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galsarel.App.Thermostat.Helpers;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Managers;
using Galsarel.App.LibPages.XmlStoreData;
using Xunit;

namespace Galsarel.Tests
{
    public class LibPagesTests : FormsTest
    {
        readonly string folder = ProfileManager.ProfilesPath("anna@example.com", 3, 7);

        [Fact]
        public void AWeeksProgramIsWrittenAsProfileXmlAndReadBackUnchanged()
        {
            DateTime monday = new DateTime(2024, 3, 4);
            var week = new List<TimelineItem>();
            // Three points a day: Night at midnight, Day at 6:30 plus one minute per day, and from
            // 8 plus one hour per day Away on days 0 to 4 and Protection on 5 and 6, so no two
            // days are alike.
            for (int day = 0; day < 7; day++)
            {
                week.Add(new TimelineItem { Date = monday.AddDays(day), TemperaturePreset = TemperaturePresetType.Night });
                week.Add(new TimelineItem { Date = monday.AddDays(day).AddHours(6).AddMinutes(30 + day), TemperaturePreset = TemperaturePresetType.Day });
                week.Add(new TimelineItem { Date = monday.AddDays(day).AddHours(8 + day), TemperaturePreset = day < 5 ? TemperaturePresetType.Away : TemperaturePresetType.Protection });
            }
            // The comparison below keeps only DoSave items, so whatever DoSave excludes must not
            // come back from the file.
            week.Add(new TimelineItem { Date = monday.AddHours(12), IsNowBar = true });
            var created = new DateTime(2024, 3, 1, 9, 15, 0);

            string xml = new ProfileXmlConverterV2().ConvertProjectToXml(folder, 3, week, "Week", false, created);

            Assert.Contains("<name>Week</name>", xml);
            // GetDataProvider reads program 3 from the same folder, so the conversion above must
            // have written it there.
            var provider = new ProfileManager { UserDirectoryPath = folder }.GetDataProvider(3, true);
            Assert.True(provider.IsValid);
            Assert.Equal("Week", provider.ProgramName);
            Assert.False(provider.IsDailyProgram);
            Assert.Equal(created, provider.CreatedOn);
            Assert.Equal(week.Where(p => p.DoSave).Select(p => (p.Day, p.TimeSpan, p.TemperaturePreset)),
                         provider.Items.Select(p => (p.Day, p.TimeSpan, p.TemperaturePreset)));
            // Writing the read-back items again must give the same XML text, with name, kind and
            // creation time included.
            Assert.Equal(xml, new ProfileXmlConverterV2().ConvertProjectToXml(folder, 3, provider.Items.ToList(), provider.ProgramName, provider.IsDailyProgram, provider.CreatedOn));
        }

        [Fact]
        public void AThermostatConfigurationIsSavedAndReloadedUnchanged()
        {
            var configuration = new ThermostatConfigurationProvider(folder)
            {
                Friendly_name = "Living room",
                Temperature_format = "FAHRENHEIT",
                Heating_day_temperature = "21.50000",
                Cooling_night_temperature = "26.00000",
                Utc_offset = "+01:00",
                Automatic_daylight = Galsarel.App.Common.Thermostat.Constants.enDaylightState.DAYLIGHT_ENABLE_ON
            };
            // The reloaded provider must come from the file, and its XML must equal the saved
            // file's text exactly.
            Assert.True(configuration.SaveToXml());

            var reloaded = new ThermostatConfigurationProvider(folder);

            Assert.True(reloaded.LoadedFromFile);
            Assert.Equal(new FileUtils().LoadText(configuration.ConfigurationPath), reloaded.GetXml());
            Assert.Equal("Living room", reloaded.Friendly_name);
            var program = new TimelineItemsDataProvider(folder, 1);
            // A default daily program built in that folder takes the saved heating day
            // temperature, 21.5, and is not in Celsius because the format saved is Fahrenheit.
            program.CreateDefaultDailyPrograms(TemperaturePresetType.Day, true);
            Assert.Equal(21.5m, program.Items[0].Temperature);
            Assert.False(program.Items[0].IsCelsius);
        }
    }
}
