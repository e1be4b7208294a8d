using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Galsarel.App.LibPages.Commons.Enums;
using Galsarel.App.LibPages.XmlStoreData;

namespace Galsarel.App.LibPages
{
    /// <summary>
    /// One program (profile slot) of a thermostat: its slots for the current week, read from and
    /// written to the profile's file (ProfileXmlConverterV2) in the thermostat's folder, with the
    /// preset temperatures of the thermostat's configuration file in that folder.
    /// </summary>
    public class TimelineItemsDataProvider
    {
        private readonly string folder;
        private readonly ThermostatConfigurationProvider configuration;
        
        private DateTime? createdOn;

        public TimelineItemsDataProvider(string folder, int profileId)
        {
            this.folder = folder;
            ProfileId = profileId;
            Items = new ObservableCollection<TimelineItem>();
            configuration = new ThermostatConfigurationProvider(folder);
            TemperatureProvider = new TemperaturePresetProvider(configuration);
        }

        public int ProfileId { get; }
        public string ProfileFileName => ProfileXmlConverterV2.GetFileNameForProfile(ProfileId);
        public string FilePath => Path.Combine(folder, ProfileFileName);
        public string ProgramName { get; set; }
        public bool IsDailyProgram { get; set; }
        public bool IsValid { get; private set; }
        public DateTime CreatedOn => createdOn ?? DateTime.MinValue;
        public ObservableCollection<TimelineItem> Items { get; private set; }
        public TemperaturePresetProvider TemperatureProvider { get; }
        internal bool IsHeating { get; private set; } = true;

        /// <summary>
        /// Reads the profile's file; a missing or unreadable file leaves no slots and IsValid false.
        /// </summary>
        public void LoadDataFromFiles(bool isHeating)
        {
            IsHeating = isHeating;
            Items = new ObservableCollection<TimelineItem>();
            AllDaysEntries schedule = new ProfileXmlConverterV2().ConvertXmlToProject(FilePath);
            IsValid = schedule != null && schedule.IsValid;
            if (schedule == null)
            {
                return;
            }
            ProgramName = schedule.ProgramName;
            IsDailyProgram = schedule.ProgramType == WizardSelectedProgramType.Daily;
            createdOn = schedule.CreatedOn;
            foreach (WeekDays day in Enum.GetValues(typeof(WeekDays)))
            {
                foreach (XmlDayTemperatureEntry entry in schedule.Day(day).Items)
                {
                    Items.Add(NewItem(DayDate(day) + entry.Time, entry.TemperaturePresetType));
                }
            }
        }

        /// <summary>
        /// The day's slots in time order, closed by a slot at the next midnight in the last
        /// slot's preset.
        /// </summary>
        public ObservableCollection<TimelineItem> ItemsForDay(WeekDays day)
        {
            var items = new ObservableCollection<TimelineItem>(Items.Where(p => p.Day == day).OrderBy(p => p.Date));
            if (items.Count > 0)
            {
                TimelineItem end = NewItem(DayDate(day).AddDays(1), items.Last().TemperaturePreset);
                end.IsDayEnd = true;
                items.Add(end);
            }
            return items;
        }

        /// <summary>
        /// Gives the day a copy of the given slots (taken from any day) and returns its new list.
        /// </summary>
        public ObservableCollection<TimelineItem> ReplaceItemsForDay(WeekDays day, List<TimelineItem> items)
        {
            foreach (TimelineItem old in Items.Where(p => p.Day == day).ToList())
            {
                Items.Remove(old);
            }
            foreach (TimelineItem item in items.Where(p => p.DoSave))
            {
                Items.Add(NewItem(DayDate(day) + item.TimeSpan, item.TemperaturePreset));
            }
            return ItemsForDay(day);
        }

        /// <summary>
        /// Every day gets one slot from midnight in the given preset.
        /// </summary>
        public void CreateDefaultDailyPrograms(TemperaturePresetType preset, bool isHeating)
        {
            IsHeating = isHeating;
            Items = new ObservableCollection<TimelineItem>();
            foreach (WeekDays day in Enum.GetValues(typeof(WeekDays)))
            {
                Items.Add(NewItem(DayDate(day), preset));
            }
            IsDailyProgram = true;
            IsValid = true;
        }

        /// <summary>
        /// Shows the slots with the heating or the cooling temperatures and colours.
        /// </summary>
        public void UpdateTemperatureProgramType(bool isHeating)
        {
            IsHeating = isHeating;
            foreach (TimelineItem item in Items)
            {
                item.Temperature = TemperatureProvider.GetTemp(item.TemperaturePreset, IsHeating);
                item.Background = TemperatureProvider.GetTemperatureColor(item.TemperaturePreset, IsHeating);
            }
        }

        public TimelineItem GetItemOnTime(DateTime date)
        {
            return Items.FirstOrDefault(p => p.Date == date);
        }

        /// <summary>
        /// When the program next changes the temperature after the given time, the week wrapping
        /// round; null without slots.
        /// </summary>
        public DateTime? GetNextTemperatureChange(DateTime now)
        {
            foreach (DateTime change in Items.Select(p => p.Date).Concat(Items.Select(p => p.Date.AddDays(7))).OrderBy(p => p))
            {
                if (change > now)
                {
                    return change;
                }
            }
            return null;
        }

        /// <summary>
        /// Writes the program to its file, keeping its creation date.
        /// </summary>
        public void Save()
        {
            new ProfileXmlConverterV2().ConvertProjectToXml(folder, ProfileId, Items.ToList(), ProgramName, IsDailyProgram, createdOn);
            IsValid = true;
        }

        /// <summary>
        /// Writes the program to its file as a new one under the given name (created now).
        /// </summary>
        public void SaveAs(string name, bool isDaily)
        {
            ProgramName = name;
            IsDailyProgram = isDaily;
            createdOn = null;
            Save();
        }

        public void SaveAs(string name)
        {
            SaveAs(name, IsDailyProgram);
        }

        private TimelineItem NewItem(DateTime date, TemperaturePresetType preset)
        {
            return new TimelineItem
            {
                Date = date,
                TemperaturePreset = preset,
                Temperature = TemperatureProvider.GetTemp(preset, IsHeating),
                Background = TemperatureProvider.GetTemperatureColor(preset, IsHeating),
                IsCelsius = configuration.IsCelsius || !configuration.LoadedFromFile
            };
        }

        private static DateTime DayDate(WeekDays day)
        {
            return WeekDaysUtils.ThisMonday.AddDays((int)day - 1);
        }
    }
}
