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
            for (int i = 0; i + 1 < items.Count; i++)
            {
                items[i].ItemWidth = (items[i + 1].Date - items[i].Date).TotalMinutes * TimelineItem.OneMinuteWidth;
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

        /// <summary>
        /// Every day gets the wizard's day: night until waking up, day until leaving, away until
        /// coming back, day until going to bed, then night; a day spent at home (AtHomeWeekdays)
        /// has no away time. A daily program has the same day for every day.
        /// </summary>
        public void CreateDailyPrograms(Wizard.WizardSharedData data)
        {
            IsHeating = data.IsHeating;
            IsDailyProgram = data.ProgramType == WizardSelectedProgramType.Daily;
            Items = new ObservableCollection<TimelineItem>();
            foreach (WeekDays day in Enum.GetValues(typeof(WeekDays)))
            {
                bool atHome = !IsDailyProgram && data.AtHomeWeekdays != null && data.AtHomeWeekdays.TryGetValue(day, out bool home) && home;
                Items.Add(NewItem(DayDate(day), TemperaturePresetType.Night));
                Items.Add(NewItem(DayDate(day) + data.Wakeup, TemperaturePresetType.Day));
                if (!atHome)
                {
                    Items.Add(NewItem(DayDate(day) + data.Away, TemperaturePresetType.Away));
                    Items.Add(NewItem(DayDate(day) + data.BackHome, TemperaturePresetType.Day));
                }
                Items.Add(NewItem(DayDate(day) + data.Gotobed, TemperaturePresetType.Night));
            }
            IsValid = true;
        }

        /// <summary>
        /// Puts the preset from start to end of the day, the day's preset at end going on after
        /// it. Refused when the preset is already there all along, or when the day would have more
        /// than the maximum of slots.
        /// </summary>
        public AddIntervalResult TryAddInterval(WeekDays day, TimeSpan start, TimeSpan end, TemperaturePresetType preset, bool isHeating)
        {
            IsHeating = isHeating;
            var slots = Items.Where(p => p.Day == day).OrderBy(p => p.Date).ToList();
            if (start >= end || slots.Count == 0)
                return AddIntervalResult.Failed;
            TemperaturePresetType PresetAt(TimeSpan time) => slots.LastOrDefault(p => p.TimeSpan <= time)?.TemperaturePreset ?? slots[0].TemperaturePreset;
            if (PresetAt(start) == preset && slots.All(p => p.TimeSpan <= start || p.TimeSpan >= end || p.TemperaturePreset == preset))
                return AddIntervalResult.PresetExists;

            var next = new List<TimelineItem>(slots.Where(p => p.TimeSpan < start || p.TimeSpan > end)) { NewItem(DayDate(day) + start, preset) };
            if (end < TimeSpan.FromDays(1) && slots.All(p => p.TimeSpan != end))
                next.Add(NewItem(DayDate(day) + end, PresetAt(end)));
            next.AddRange(slots.Where(p => p.TimeSpan == end));
            if (next.Count > DefaultValues.MaximumTimeSlotsNewVersions)
                return AddIntervalResult.MaximumTimeslotsReached;
            ReplaceItemsForDay(day, next.OrderBy(p => p.TimeSpan).ToList());
            return AddIntervalResult.Success;
        }

        /// <summary>
        /// The interval on every day of a daily program (all days have the same slots).
        /// </summary>
        public AddIntervalResult TryAddDailyIntervals(TimeSpan start, TimeSpan end, TemperaturePresetType preset, bool isHeating)
        {
            AddIntervalResult result = TryAddInterval(WeekDays.Monday, start, end, preset, isHeating);
            if (result == AddIntervalResult.Success)
            {
                var monday = Items.Where(p => p.Day == WeekDays.Monday).ToList();
                foreach (WeekDays day in Enum.GetValues(typeof(WeekDays)))
                {
                    ReplaceItemsForDay(day, monday);
                }
            }
            return result;
        }

        /// <summary>
        /// The slot starting the interval.
        /// </summary>
        public TimelineItem GetInterval(WeekDays day, TimeSpan start, TimeSpan end, TemperaturePresetType preset, bool isHeating)
        {
            return Items.FirstOrDefault(p => p.Day == day && p.TimeSpan == start && p.TemperaturePreset == preset);
        }

        /// <summary>
        /// Moves the slot starting at date to start-end with the preset: the slot is taken out
        /// (its time going to the slot before) and the interval put in.
        /// </summary>
        public void ChangeInterval(DateTime date, WeekDays day, TimeSpan start, TimeSpan end, TemperaturePresetType preset, bool isHeating)
        {
            TimelineItem slot = GetItemOnTime(date);
            if (slot != null && Items.Count(p => p.Day == day) > 1 && slot.TimeSpan != TimeSpan.Zero)
                Items.Remove(slot);
            TryAddInterval(day, start, end, preset, isHeating);
        }

        /// <summary>
        /// Takes a slot out, its time going to the slot before (the first slot's to the next);
        /// false for a day's only slot.
        /// </summary>
        public bool DeleteTimeslot(TimelineItem slot)
        {
            var day = Items.Where(p => p.Day == slot.Day).OrderBy(p => p.Date).ToList();
            if (day.Count < 2 || !Items.Remove(slot))
                return false;
            if (slot.TimeSpan == TimeSpan.Zero)
                day[1].Date = slot.Date;
            return true;
        }

        /// <summary>
        /// Keeps one slot per time: the last set.
        /// </summary>
        public void RemoveDuplicates()
        {
            foreach (var same in Items.GroupBy(p => p.Date).Where(g => g.Count() > 1).ToList())
            {
                foreach (TimelineItem item in same.Take(same.Count() - 1))
                    Items.Remove(item);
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
