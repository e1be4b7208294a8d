using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Enums;
using Galsarel.App.LibPages.XmlStoreData;
using Xamarin.Forms;

namespace Galsarel.App.LibPages
{
    /// <summary>
    /// One slot of a program: from Date on, the preset's temperature applies until the next slot.
    /// A day's list ends with a slot at the next midnight (IsDayEnd) and a timeline may hold a bar
    /// for the thermostat's now (IsNowBar); neither is saved.
    /// </summary>
    public class TimelineItem : INotifyPropertyChanged, ISelectable
    {
        private Color background;
        private bool isEnabled = true;
        private string labelTimeSlot;
        private LayoutOptions labelAlignment = LayoutOptions.Center;
        private TimelineViewMode timelineViewMode = TimelineViewMode.View;

        public event PropertyChangedEventHandler PropertyChanged;

        public DateTime Date { get; set; }
        public TemperaturePresetType TemperaturePreset { get; set; }
        public decimal Temperature { get; set; }
        public bool IsCelsius { get; set; } = true;
        public bool IsNowBar { get; set; }
        public string Label { get; set; }
        public bool IsSelected { get; set; }
        internal bool IsDayEnd { get; set; }

        /// <summary>
        /// The width of a minute on a day's timeline (BelsavoTimelineListView's scale).
        /// </summary>
        public const double OneMinuteWidth = 0.6;

        /// <summary>
        /// The slot's length on the day's timeline; set by the day's list.
        /// </summary>
        public double ItemWidth { get; set; }

        public bool LabelVisible => !IsNowBar;

        public WeekDays Day => WeekDaysUtils.ConvertToWeekDay((IsDayEnd ? Date.AddDays(-1) : Date).DayOfWeek);
        public TimeSpan TimeSpan => Date.TimeOfDay;
        public bool DoSave => !IsNowBar && !IsDayEnd;
        public string LabelTime => GetLabelTime();
        public string LabelTemperature => (IsCelsius ? Temperature : DataCommon.CelsiusToFahrenheit(Temperature)).ToString("0.0") + "°";

        public Color Background
        {
            get => background;
            set => Set(ref background, value);
        }

        public bool IsEnabled
        {
            get => isEnabled;
            set => Set(ref isEnabled, value);
        }

        public string LabelTimeSlot
        {
            get => labelTimeSlot;
            set => Set(ref labelTimeSlot, value);
        }

        public LayoutOptions LabelAlignment
        {
            get => labelAlignment;
            set => Set(ref labelAlignment, value);
        }

        public TimelineViewMode TimelineViewMode
        {
            get => timelineViewMode;
            set => Set(ref timelineViewMode, value);
        }

        /// <summary>
        /// The slot's start, e.g. "07:30"; a day's end shows as "24:00".
        /// </summary>
        public string GetLabelTime()
        {
            return IsDayEnd ? "24:00" : Date.ToString("HH:mm");
        }

        /// <summary>
        /// The end of a timeline that runs past today is shown with its day, e.g. "07:30 Tue".
        /// </summary>
        public string GetLabelTimeExtended(DateTime now, DateTime end)
        {
            return end.Date > now.Date ? Date.ToString("HH:mm ddd") : GetLabelTime();
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
