/*
 * Draws a horizontal thermostat timeline. A list of dated TimelineItem entries is sorted and
 * turned into proportionally wide coloured columns inside an inner three-row grid, with optional
 * time labels, a "now" marker and a remaining-time caption underneath. AddTimelineItems stores the
 * items and calls SetTimelineItems, which clears and rebuilds every column and label. It can also
 * start a one-second Device timer whose callback, TimerSetTimelineItems, repeats that rebuild
 * every 30 ticks, and around midnight in Program mode. The rebuild's return value keeps or ends
 * the timer, so StopTimer (Working false) or an empty item list ends the refresh loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.Commons.Enums;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.LibPages.Localization;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Commons.Controls
{
    /// <summary>
    /// Outer grid: row 0 holds the timeline, row 1 the remaining-time caption.
    /// </summary>
    public class BelsavoTimelineGrid : Grid
    {
        private enum LabelAlignment
        {
            None,
            Left,
            Right,
        }

        public static BindableProperty ElapsedTimeCommandProperty = BindableProperty.Create(nameof(ElapsedTimeCommand), typeof(ICommand), typeof(BelsavoTimelineGrid));

        private readonly LabelLibPages _labelText;
        private readonly Grid _timelineGrid;

        /// <summary>
        /// Earliest and latest item dates from the last rebuild; _end also bounds the
        /// remaining-time caption.
        /// </summary>
        private DateTime _start;
        private DateTime _end;
        /// <summary>
        /// Span between _start and _end; each column's width is its share of this value. When it is
        /// zero, every column gets width zero.
        /// </summary>
        private double _totalMinutes;

        /// <summary>
        /// Items sorted by Date with duplicates removed; AddTimelineItems replaces it, and
        /// Program-mode rebuilds reload it from DataProvider.
        /// </summary>
        private List<TimelineItem> _orderedItems;
        private const int REFRESH_RATE_IN_SECONDS = 30;
        private bool _timerStarted = false;
        /// <summary>
        /// Ticks of the one-second timer since the last periodic rebuild; reset to 0 when a rebuild
        /// runs or a timer starts.
        /// </summary>
        private int _countTimer = 0;
        /// <summary>
        /// Set after a rebuild that has a now item, so the 30-second shift of interior dates is
        /// applied only once to the same item objects; cleared whenever the list is replaced.
        /// </summary>
        private bool _datesShifted = false;

        /// <summary>
        /// While true, timer ticks can keep returning true and the Device timer keeps firing; once
        /// false, the next tick returns false and the timer ends.
        /// </summary>
        public bool Working
        {
            get; set;
        }

        public bool ShowNowLabel
        {
            get; set;
        }

        /// <summary>
        /// Chooses the data source (Program reloads today's items from DataProvider) and the label
        /// layout used in AddTimelineItem.
        /// </summary>
        public ThermostatViewMode Mode
        {
            get; set;
        }

        /// <summary>
        /// When set, ManualMode, TemperatureAdjustement and TimerMode take the now time from the
        /// first thermostat's clock instead of the shared one.
        /// </summary>
        public bool AllHouseCommandOn
        {
            get; set;
        }
        public ICommand ElapsedTimeCommand
        {
            get { return (ICommand)GetValue(ElapsedTimeCommandProperty); }
            set { SetValue(ElapsedTimeCommandProperty, value); }
        }
        /// <summary>
        /// Read only in Program mode; its ItemsForDay result for today replaces the stored items on
        /// every rebuild.
        /// </summary>
        public TimelineItemsDataProvider DataProvider { get; set; }


        /// <summary>
        /// With showRemainingTime false, row 1 stays empty, so SetLabelText changes a label that is
        /// never shown.
        /// </summary>
        public BelsavoTimelineGrid(bool showRemainingTime = true)
        {
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            _labelText = new LabelLibPages
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
            };

            // Inner rows: 0 holds non-Program time labels and the now caption, 1 the coloured
            // band, 2 Program-mode time labels.
            _timelineGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 0,
                RowSpacing = 0,
                RowDefinitions = new RowDefinitionCollection
                {
                        new RowDefinition { Height = 20 },
                         new RowDefinition { Height = 30 },
                        new RowDefinition { Height = 20 },
                }
            };



            Children.Add(_timelineGrid, 0, 0);
            if (showRemainingTime)
                Children.Add(_labelText, 0, 1);

            BackgroundColor = Color.Transparent;
        }

        public void SetLabelText(string text, Color color)
        {
            _labelText.Text = text;
            _labelText.TextColor = color;
        }

        /// <summary>
        /// Shows the time left from selectedDate until _end. The caption is empty when the relevant
        /// forever flag is set, selectedDate is not before _end, or _end is DateTime.MaxValue.
        /// </summary>
        public void SetLabelTextByDate(DateTime selectedDate, Color c, bool isAllHouse)
        {
            string Text = string.Empty;

            // The flag checked depends on isAllHouse: TimelineUtils.Forever for a single device,
            // AllHouseForever for the whole house.
            if ((!isAllHouse && !TimelineUtils.Forever) || (isAllHouse && !TimelineUtils.AllHouseForever))
            {
                var remainingTime = new TimeSpan();
                if (selectedDate < _end && _end != DateTime.MaxValue)
                {
                    remainingTime = _end - selectedDate;

                    Text = GetRemainingTime(remainingTime);
                }
            }
            SetLabelText(Text, c);
        }

        /// <summary>
        /// Builds the caption from the Days, Hours and Minutes components, ignoring seconds, and
        /// drops parts that are zero. Example: 1 day, 2 hours, 0 minutes takes the days-and-hours
        /// branch: "1 " + THERMO_DAY + " " + THERMO_AND + " 2 " + THERMO_HOURS + " " +
        /// THERMO_REMAINING_PL.
        /// </summary>
        private string GetRemainingTime(TimeSpan remainingTime)
        {
            string text = string.Empty;
            string txtDays = string.Empty;
            string txtMinutes = string.Empty;
            string txtHours = string.Empty;
            bool showDays = (remainingTime.Days) > 0;
            bool showHours = (remainingTime.Hours) > 0;
            bool showMinutes = (remainingTime.Minutes) > 0;

            if (showDays)
            {
                var plural = remainingTime.Days > 1 ? AppResources.THERMO_DAYS : AppResources.THERMO_DAY;
                txtDays = $"{remainingTime.Days} {plural}";
            }

            if (showHours)
            {
                var plural = remainingTime.Hours > 1 ? AppResources.THERMO_HOURS : AppResources.THERMO_HOUR;
                txtHours = $"{remainingTime.Hours} {plural}";
            }

            if (showMinutes)
            {
                var plural = remainingTime.Minutes > 1 ? AppResources.THERMO_MINUTES : AppResources.THERMO_MINUTE;
                txtMinutes = $"{remainingTime.Minutes} {plural}";
            }

            // Two or three parts always end with the plural remaining text; a single part uses the
            // singular only when its count is exactly 1.
            if (showDays && showHours && showMinutes)
            {
                text = $"{txtDays}, {txtHours} {AppResources.THERMO_AND} {txtMinutes} {AppResources.THERMO_REMAINING_PL}";
            }
            else if (showDays && showHours)
            {
                text = $"{txtDays} {AppResources.THERMO_AND} {txtHours} {AppResources.THERMO_REMAINING_PL}";
            }
            else if (showDays && showMinutes)
            {
                text = $"{txtDays} {AppResources.THERMO_AND} {txtMinutes} {AppResources.THERMO_REMAINING_PL}";
            }
            else if (showHours && showMinutes)
            {
                text = $"{txtHours} {AppResources.THERMO_AND} {txtMinutes} {AppResources.THERMO_REMAINING_PL}";
            }
            else if (showDays)
            {
                text = $"{txtDays} {(remainingTime.Days == 1 ? AppResources.THERMO_REMAINING : AppResources.THERMO_REMAINING_PL)}";
            }
            else if (showHours)
            {
                text = $"{txtHours} {(remainingTime.Hours == 1 ? AppResources.THERMO_REMAINING : AppResources.THERMO_REMAINING_PL)}";
            }
            else if (showMinutes)
            {
                text = $"{txtMinutes} {(remainingTime.Minutes == 1 ? AppResources.THERMO_REMAINING : AppResources.THERMO_REMAINING_PL)}";
            }

            // When all three parts are zero, e.g. 45 seconds left, the fixed less-than-a-minute
            // text is used.
            if (!showDays && !showHours && !showMinutes && remainingTime.Minutes == 0)
            {
                text = AppResources.THERMO_REMAINING_LESS_MINUTE;
            }

            return text;
        }

        /// <summary>
        /// Replaces the stored items, rebuilds at once and, if needed, starts the periodic refresh.
        /// Working is set to true here, so this also re-enables refreshing after StopTimer.
        /// </summary>
        public void AddTimelineItems(List<TimelineItem> items, bool isAllHouse = false)
        {
            _orderedItems = new List<TimelineItem>();
            // Where runs lazily during the foreach, so Contains sees the items already added and
            // skips any item equal to an earlier one.
            foreach (var item in items.OrderBy(p => p.Date).ToList().Where(item => !_orderedItems.Contains(item)))
            {
                _orderedItems.Add(item);
            }
            // The new item objects have not been shifted yet, so the 30-second shift must run
            // again.
            _datesShifted = false;
            Working = true;
            SetTimelineItems(isAllHouse);

            // A single-device timeline refreshes unless Forever is set, and always in Program
            // mode. An all-house timeline refreshes unless AllHouseForever is set.
            if (!isAllHouse)
            {
                if (!TimelineUtils.Forever ||
                    (!isAllHouse && Mode == ThermostatViewMode.Program)
                    )
                {
                    if (!_timerStarted)
                    {
                        _countTimer = 0;
                        // One timer runs at a time; it clears _timerStarted when it stops.
                        // Calling this again replaces the items and reuses a running timer.
                        Device.StartTimer(TimeSpan.FromSeconds(1), () => _timerStarted = TimerSetTimelineItems(isAllHouse));
                        _timerStarted = true;
                    }
                }
            }
            else
            {
                if (!TimelineUtils.AllHouseForever || (!isAllHouse && Mode == ThermostatViewMode.Program))
                {
                    if (!_timerStarted)
                    {
                        _countTimer = 0;
                        Device.StartTimer(TimeSpan.FromSeconds(1), () => _timerStarted = TimerSetTimelineItems(isAllHouse));
                        _timerStarted = true;
                    }
                }
            }
        }

        /// <summary>
        /// Timer callback, run once a second; its return value decides whether Device.StartTimer
        /// schedules another tick.
        /// </summary>
        private bool TimerSetTimelineItems(bool isAllHouse)
        {
            _countTimer++;

            // Ticks 1 to 29 only check for midnight; the 30th tick resets the count and rebuilds,
            // so the regular refresh happens every 30 seconds.
            if (_countTimer < REFRESH_RATE_IN_SECONDS)
            {
                if (Mode == ThermostatViewMode.Program)
                {
                    var nowTime = ThermostatTime.Instance.Now;
                    // In Program mode the timeline shows one day, so it is rebuilt in the last two
                    // seconds before midnight and the first two after it, letting ItemsForDay pick
                    // up the new day. Example: 23:59:58.5 is 1.5 s before midnight and triggers a
                    // rebuild.
                    if ((nowTime.Hour == 23 && nowTime.Minute == 59))
                    {
                        TimeSpan ts = nowTime.Date.AddDays(1) - nowTime;
                        if (ts.TotalSeconds < 2)
                        {
                            return SetTimelineItems(isAllHouse);
                        }
                    }
                    else if ((nowTime.Hour == 0 && nowTime.Minute == 0))
                    {
                        TimeSpan ts = nowTime - nowTime.Date;
                        if (ts.TotalSeconds < 2)
                        {
                            return SetTimelineItems(isAllHouse);
                        }
                    }
                }

                // Between refreshes, the timer lives exactly as long as Working is true.
                return Working;
            }
            else
            {
                _countTimer = 0;
                return SetTimelineItems(isAllHouse);
            }
        }

        /// <summary>
        /// Clears and rebuilds the inner grid from _orderedItems and returns whether the timer
        /// should keep running. It returns false when Working is false or there are no items,
        /// otherwise Working.
        /// </summary>
        private bool SetTimelineItems(bool isAllHouse)
        {
            if (!Working)
                return Working;

            // This check uses the stored list before any Program-mode reload; an empty list stops
            // the timer.
            if (_orderedItems == null || _orderedItems.Count == 0)
                return false;
           

            // Program mode discards the stored items and takes today's items from DataProvider,
            // ordered and deduplicated as in AddTimelineItems. If DataProvider or its Items is
            // null, the list stays empty and the next check stops the timer.
            if (Mode == ThermostatViewMode.Program)
            {
                _orderedItems = new List<TimelineItem>();
                _datesShifted = false;
                if (DataProvider != null && DataProvider.Items != null)
                {
                    var programItems = DataProvider.ItemsForDay(WeekDaysUtils.Today);
                    foreach (var item in programItems.ToList().OrderBy(p => p.Date).ToList().Where(item => !_orderedItems.Contains(item)))
                    {
                        _orderedItems.Add(item);
                    }
                }
            }

            if (_orderedItems.Count == 0)
                return false;

            // Bounds come from the items before the now item is moved, so _totalMinutes describes
            // the stored schedule.
            _start = _orderedItems.Min(p => p.Date);
            _end = _orderedItems.Max(p => p.Date);
            _totalMinutes = (_end - _start).TotalMinutes;

            _timelineGrid.Children.Clear();
            _timelineGrid.ColumnDefinitions.Clear();

            // The item flagged IsNowBar is moved to the current time, so it marks where now lies
            // on the timeline.
            var nowItem = _orderedItems.FirstOrDefault(p => p.IsNowBar);
            if (nowItem != null)
            {
                switch (Mode)
                {
                    case ThermostatViewMode.ManualMode:
                        if (AllHouseCommandOn) nowItem.Date = ThermostatTime.Instance.GetFirstThermostatTime().Now;
                        else nowItem.Date = ThermostatTime.Instance.Now;


                        // When the now time reaches or passes _end, the method returns before
                        // adding any columns, but it still returns Working, so the timer keeps
                        // ticking.
                        if (nowItem.Date < _end)
                        {
                            SetLabelTextByDate(nowItem.Date, BelsavoColor.White80, isAllHouse);
                        }
                        else
                        {
                            return Working;
                        }
                        break;

                    case ThermostatViewMode.TemperatureAdjustement:
                        if (AllHouseCommandOn) nowItem.Date = ThermostatTime.Instance.GetFirstThermostatTime().Now;
                        else nowItem.Date = ThermostatTime.Instance.Now;

                        if (nowItem.Date < _end)
                        {
                            SetLabelTextByDate(nowItem.Date, BelsavoColor.White80, isAllHouse);
                        }
                        else
                        {
                            return Working;
                        }
                        break;

                    case ThermostatViewMode.TimerMode:
                        if (AllHouseCommandOn) nowItem.Date = ThermostatTime.Instance.GetFirstThermostatTime().Now;
                        else nowItem.Date = ThermostatTime.Instance.Now;


                        if (nowItem.Date < _end)
                        {
                            SetLabelTextByDate(nowItem.Date, BelsavoColor.White80, isAllHouse);
                        }
                        else
                        {
                            return Working;
                        }
                        break;

                    // Program mode only moves the now item; no remaining-time caption is written.
                    case ThermostatViewMode.Program: nowItem.Date = ThermostatTime.Instance.Now; break;
                }
            }
            else if (!isAllHouse && TimelineUtils.Forever
                || (isAllHouse && TimelineUtils.AllHouseForever))
            {
                // Without a now item and with the forever flag set, the caption is cleared.
                SetLabelText(string.Empty, ThermoColor.CoolAntigelo);
            }

            try
            {
                var nowPosition = GetNowIndex(_orderedItems);

                for (var i = 0; i < _orderedItems.Count(); i++)
                {
                    // On the first pass with a now item, interior items other than the now item
                    // move 30 seconds earlier. The first and last items stay put, so _start, _end
                    // and _totalMinutes still match the columns.
                    if (!_datesShifted && nowItem != null && !_orderedItems[i].IsNowBar && i != 0 && i != _orderedItems.Count - 1)
                    {
                        _orderedItems[i].Date = _orderedItems[i].Date.AddSeconds(-30);
                    }


                    var percentage = 0.0;
                    if (_totalMinutes != 0)
                    {
                        var end = _end;
                        if (i < _orderedItems.Count() - 1)
                            end = _orderedItems[i + 1].Date;

                        // Column width is this item's share of the span up to the next item, or to
                        // _end for the last one. Example: _start 06:00 and _end 22:00 (960
                        // minutes), with an item at 08:00 followed by one at 12:00, gives 240 /
                        // 960 = 0.25, so 100 units of a 400-wide grid.
                        percentage = (end - _orderedItems[i].Date).TotalMinutes / _totalMinutes;
                    }
                    var gridWidth = _timelineGrid.Width * percentage;

                    // A negative width, such as when the now item's new date is later than the
                    // next item's, adds no column or block for that item.
                    if (gridWidth < 0) continue;

                    _timelineGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = gridWidth });
                    if (ShowNowLabel)
                    {
                        AddTimelineItem(_orderedItems[i], gridWidth, LabelTextPosition(_orderedItems, i, nowPosition));
                    }
                    else
                    {
                        AddTimelineItem(_orderedItems[i], gridWidth, LabelAlignment.None);
                    }
                }

                // Marks the dates as shifted only when the shift above could have run.
                if (nowItem != null)
                    _datesShifted = true;

                // In Program mode the now bar is drawn separately from the column list by
                // ShowNowBar.
                if (ShowNowLabel && Mode == ThermostatViewMode.Program)
                {
                    ShowNowBar();
                }
            }
            catch (System.Exception e)
            {
                // Any exception during layout is logged and swallowed; the method still returns
                // Working, so the timer goes on.
                cLogger.TraceIt("BelsavoTimelineGrid.SetTimelineItems", "Exception while launching app!", cLogger.enLoggingType.Error, Utils.GetCurrentTime(), e, false);
            }

            return Working;
        }

        /// <summary>
        /// Picks the side, if any, for the time label of the column just before the now index and
        /// the column at it; all other columns get None. The choice uses the gap between the
        /// now-index item and its predecessor and the item's TimeSpan.
        /// </summary>
        private LabelAlignment LabelTextPosition(List<TimelineItem> items, int currentPosition, int nowPosition)
        {
            if (currentPosition == nowPosition - 1)
            {
                var currentItem = items.ElementAt(currentPosition);
                var lastNowItemDiff = (items.ElementAt(nowPosition).Date - items.ElementAt(nowPosition - 1).Date);
                // Example: a 2-hour gap with a TimeSpan of 5 hours puts the label Left; a 4-hour
                // gap with a TimeSpan of 2 hours puts it Right.
                if (lastNowItemDiff.TotalHours < 3 || currentItem.TimeSpan.Hours > 3)
                {
                    if (currentItem.TimeSpan.TotalHours < 3)
                        return LabelAlignment.None;
                    else
                        return LabelAlignment.Left;
                }
                else
                {
                    return LabelAlignment.Right;
                }
            }

            if (currentPosition == nowPosition)
            {
                if (nowPosition > 0)
                {
                    var lastNowItemDiff = (items.ElementAt(nowPosition).Date - items.ElementAt(nowPosition - 1).Date);
                    var currentItem = items.ElementAt(currentPosition);
                    // A TimeSpan whose Hours are 21 to 23 or 0 puts the label Left only if the gap
                    // is at least 3 hours, else None; any other Hours value puts it Right.
                    if (currentItem.TimeSpan.Hours >= 21 || currentItem.TimeSpan.Hours == 0)
                    {
                        if (lastNowItemDiff.TotalHours >= 3)
                            return LabelAlignment.Left;
                    }
                    else
                    {
                        return LabelAlignment.Right;
                    }
                }
            }

            return LabelAlignment.None;
        }

        /// <summary>
        /// Returns the index of the first item dated after now, searching all but the last item. If
        /// none qualifies, or the list has one item, it returns the last index; for an empty list
        /// it returns 0.
        /// </summary>
        private int GetNowIndex(List<TimelineItem> items)
        {
            var now = 0;
            for (var i = 0; i < items.Count(); i++)
            {
                if (i < items.Count() - 1)
                {
                    // Because items are sorted, now < items[i].Date already implies the next item
                    // is later too. Example: dates 06:00, 09:00, 18:00 and now 08:00 give index 1.
                    if (items[i + 1].Date > ThermostatTime.Instance.Now && ThermostatTime.Instance.Now < items[i].Date)
                    {
                        now = i;
                        break;
                    }
                    else
                    {
                        continue;
                    }
                }
                else
                {
                    now = i;
                }
            }
            return now;
        }

        /// <summary>
        /// Draws the "now" caption and a 2-wide white bar at the current time of day, measuring the
        /// position from midnight against _totalMinutes.
        /// </summary>
        private void ShowNowBar()
        {
            // Example: at 12:00 with _totalMinutes 1440 the percentage is 0.5, so a 400-wide grid
            // puts the bar at 200.
            var percentage = (ThermostatTime.Instance.Now - ThermostatTime.Instance.Now.Date).TotalMinutes / _totalMinutes;
            var gridWidth = _timelineGrid.Width * percentage;

            // Keeps the 2-wide bar from starting past the right edge.
            if (gridWidth + 1 > _timelineGrid.Width)
                gridWidth = _timelineGrid.Width - 1;

            // Left padding of gridWidth - 100 shifts the 200-wide box holding the centred caption
            // so its middle lies near gridWidth.
            var nowStackPanel = new Grid
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HeightRequest = 45,
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(gridWidth - 100, 0, -100, 0),
                WidthRequest = 200,
                Children =
                {
                    new Xamarin.Forms.ContentView{
                        HeightRequest = 45,
                        Content = new LabelLibPages
                        {
                            Text = AppResources.TIMELINE_NOW,
                            HorizontalTextAlignment = TextAlignment.Center,
                            VerticalTextAlignment = TextAlignment.Start,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalOptions = LayoutOptions.StartAndExpand,
                        },
                        Padding = new Thickness(2 , 0, 3, 0),
                    }
                }
            };

            // Spanning every column lets the padding, not the column, set the caption's horizontal
            // position.
            _timelineGrid.Children.Add(nowStackPanel, 0, 0);
            Grid.SetColumnSpan(nowStackPanel, _timelineGrid.ColumnDefinitions.Count);

            // The bar spans rows 0 and 1, and its top padding of 17 pushes it down from row 0 into
            // the band of row 1.
            var barGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Start,
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(gridWidth, 17, 0, 0),
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition {Width = 2}
                },
                Children =
                {
                    new BoxView
                    {
                        WidthRequest = 2,
                        Color = Color.White,
                    }
                }
            };
            _timelineGrid.Children.Add(barGrid, 0, 0);
            Grid.SetRowSpan(barGrid, 2);
            Grid.SetColumnSpan(barGrid, _timelineGrid.ColumnDefinitions.Count - 1);
        }

        /// <summary>
        /// Takes effect on the next tick, when the callback returns false; it does not cancel the
        /// Device timer directly.
        /// </summary>
        public void StopTimer()
        {
            Working = false;
        }

        /// <summary>
        /// Called right after a column is added for item, so that column is ColumnDefinitions.Count
        /// - 1. Adds the coloured block and, depending on Mode, position and labelAlignment, a tick
        /// line and a time label.
        /// </summary>
        private void AddTimelineItem(TimelineItem item, double gridWidth, LabelAlignment labelAlignment = LabelAlignment.None)
        {
            // The block fills row 1 of the new column with the item's Background colour.
            _timelineGrid.Children.Add(new Grid
            {
                BackgroundColor = item.Background,
                Padding = new Thickness(gridWidth, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand
            }, _timelineGrid.ColumnDefinitions.Count - 1, 1);


            // First and last are matched by Date, so an item sharing a date with either end is
            // treated as that end.
            bool isLast = _orderedItems.Last().Date == item.Date;
            bool isFirst = _orderedItems.First().Date == item.Date;

            var labelLayoutOption = LayoutOptions.Start;
            TextAlignment alignment = TextAlignment.Start;

            // Outside Program mode, the first item gets only its coloured block.
            if (isFirst && Mode != ThermostatViewMode.Program)
                return;

            // Outside Program mode the last item always gets a time label; otherwise only items
            // given an alignment by LabelTextPosition get one.
            bool showLabelTime = labelAlignment != LabelAlignment.None || (Mode != ThermostatViewMode.Program && isLast);

            var labelTime = string.Empty;
            // A last item at exactly midnight shows "24:00" instead of its own label, marking the
            // end of the day rather than its start.
            if (showLabelTime)
                labelTime = isLast && item.Date.Hour == 0 && item.Date.Minute == 0 ? "24:00" : item.LabelTime;

            if (isLast || labelAlignment == LabelAlignment.Left)
            {
                labelLayoutOption = LayoutOptions.End;
                alignment = TextAlignment.End;

                // End-aligned labels go into the previous column, so at least two columns are
                // needed.
                if (_timelineGrid.ColumnDefinitions.Count <= 1)
                    return;
            }

            // Outside Program mode, the last label comes from GetLabelTimeExtended with the
            // current time and _end.
            if (isLast && showLabelTime && Mode != ThermostatViewMode.Program)
                labelTime = item.GetLabelTimeExtended(ThermostatTime.Instance.Now, _end);

            // End-aligned items put their line at the right edge of the previous column, which is
            // this item's start.
            int columnPosition = _timelineGrid.ColumnDefinitions.Count - 1;
            if (isLast || labelAlignment == LabelAlignment.Left)
                columnPosition = _timelineGrid.ColumnDefinitions.Count - 2;

            if (!string.IsNullOrEmpty(labelTime))
            {
                // The now item's line is 2 wide and white; the others are 1 wide in CoolAntigelo.
                var lineGrid = new Grid
                {
                    BackgroundColor = item.IsNowBar ? Color.White : ThermoColor.CoolAntigelo,
                    HorizontalOptions = labelLayoutOption,
                    HeightRequest = 45,
                    WidthRequest = item.IsNowBar ? 2 : 1,
                    RowSpacing = 0
                };

                if (!showLabelTime || item.IsNowBar)
                {
                    _timelineGrid.Children.Add(lineGrid, (columnPosition), 1);
                }
                else
                {
                    // Outside Program mode the line spans rows 0 and 1, reaching up to the label;
                    // in Program mode it spans rows 1 and 2, down to the label row below.
                    _timelineGrid.Children.Add(lineGrid, (columnPosition), Mode == ThermostatViewMode.Program ? 1 : 0);
                    Grid.SetRowSpan(lineGrid, 2);
                }
            }

            // The now item gets only its line; its caption is drawn by ShowNowBar.
            if (!item.IsNowBar && !string.IsNullOrEmpty(labelTime))
            {
                var contentView = new Xamarin.Forms.ContentView()
                {
                    Content = new LabelLibPages
                    {
                        Text = labelTime,
                        HorizontalTextAlignment = alignment,
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = labelLayoutOption,
                        LineBreakMode = LineBreakMode.NoWrap
                    },
                    Padding = new Thickness(3, 0),
                };

                // End-aligned labels span from column 0 across the preceding columns, so the text
                // can extend left of the tick line without wrapping.
                if (isLast || labelAlignment == LabelAlignment.Left)
                {
                    _timelineGrid.Children.Add(contentView, 0, Mode == ThermostatViewMode.Program ? 2 : 0);
                    if (_timelineGrid.ColumnDefinitions.Count > 2)
                    {
                        Grid.SetColumnSpan(contentView, _timelineGrid.ColumnDefinitions.Count - 1);
                    }
                }
                else if (labelAlignment == LabelAlignment.Right)
                {
                    // Right-aligned labels span three columns starting at this one, so the text
                    // can run to the right.
                    _timelineGrid.Children.Add(contentView, columnPosition, Mode == ThermostatViewMode.Program ? 2 : 0);
                    Grid.SetColumnSpan(contentView, 3);
                }
                else
                {
                    _timelineGrid.Children.Add(contentView, columnPosition, Mode == ThermostatViewMode.Program ? 2 : 0);
                }
            }
        }
    }
}
