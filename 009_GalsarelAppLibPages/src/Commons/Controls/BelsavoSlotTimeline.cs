/*
 * Draws a horizontally scrolling week timeline with one column per TimelineItem, each sized by the
 * minutes until the next item, and lets the user pick a slot and its neighbours. Whenever
 * ItemsSource is set or changes, the items are sorted by Date into orderedItems and a rebuild of
 * the inner grid is posted to the main thread. That rebuild only lays out columns when the
 * control's parent is a ScrollView, whose width sets the pixels per minute. The same per-minute
 * width turns CurrentDay into a scroll offset, and turns scroll offsets back into a day that is
 * reported through DayChangedCommand. Tapping slots switches TimelineViewMode between View and
 * Edit. SetEditMode and SetViewMode rewrite the items' IsEnabled and label properties that the
 * buttons are bound to, and the commands report selection, deletion and neighbour picks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Galsarel.App.Common;
using Galsarel.App.LibPages.Commons.Converters;
using Galsarel.App.LibPages.Commons.Enums;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Commons.Controls
{
    /// <summary>
    /// The outer grid only hosts timelineGrid; every slot column lives in the inner grid.
    /// </summary>
    public class BelsavoSlotTimeline : Grid
    {
        /// <summary>
        /// Executed with the selected TimelineItem when it is tapped a second time while in Edit
        /// mode.
        /// </summary>
        public static readonly BindableProperty DeleteSlotCommandProperty =
            BindableProperty.Create("DeleteSlotCommand", typeof(ICommand), typeof(BelsavoSlotTimeline), null);

        /// <summary>
        /// Executed with the KeyValuePair built by GetSlot when an enabled neighbour of the
        /// selected slot is tapped in Edit mode.
        /// </summary>
        public static readonly BindableProperty SelectSlotCommandProperty =
           BindableProperty.Create("SelectSlotCommand", typeof(ICommand), typeof(BelsavoSlotTimeline), null);

        /// <summary>
        /// Executed with the tapped item on entering Edit mode, and with null when a tap in Edit
        /// mode without a selection returns to View.
        /// </summary>
        public static readonly BindableProperty EditModeCommandProperty =
          BindableProperty.Create("EditModeCommand", typeof(ICommand), typeof(BelsavoSlotTimeline), null);

        /// <summary>
        /// Executed with the WeekDays value under the left edge of the scroll view after each
        /// scroll, but only in View mode.
        /// </summary>
        public static readonly BindableProperty DayChangedCommandProperty =
         BindableProperty.Create("DayChangedCommand", typeof(ICommand), typeof(BelsavoSlotTimeline), null);

        /// <summary>
        /// Two-way; each change schedules a delayed scroll to that day through SetCurrentDay.
        /// </summary>
        public static readonly BindableProperty CurrentDayProperty =
         BindableProperty.Create("CurrentDay", typeof(WeekDays), typeof(BelsavoSlotTimeline), WeekDays.Monday, BindingMode.TwoWay, propertyChanged: OnCurrentDayChanged);

        /// <summary>
        /// Two-way; each change runs SetViewMode or SetEditMode, so SelectedTimeSlot must be set
        /// before switching to Edit.
        /// </summary>
        public static readonly BindableProperty TimelineViewModeProperty =
         BindableProperty.Create("TimelineViewMode", typeof(TimelineViewMode), typeof(BelsavoSlotTimeline), TimelineViewMode.View, BindingMode.TwoWay, propertyChanged: OnTimelineModeChanged);

        /// <summary>
        /// Bound to every slot button's height and, through TimeslotBarHeightConverter, to each
        /// border bar. The default of 60 matches what SetViewMode restores, and SetEditMode raises
        /// it to 80.
        /// </summary>
        public static readonly BindableProperty TimelineHeightProperty =
           BindableProperty.Create("TimelineHeight", typeof(double), typeof(BelsavoSlotTimeline), 60.0);
        
        /// <summary>
        /// Two-way; replacing the collection moves the CollectionChanged subscription from the old
        /// collection to the new one and rebuilds from a snapshot.
        /// </summary>
        public static BindableProperty ItemsSourceProperty = 
            BindableProperty.Create("ItemsSource", typeof(ObservableCollection<TimelineItem>), typeof(BelsavoSlotTimeline), null, BindingMode.TwoWay, null, OnItemsSourceChanged);

        /// <summary>
        /// Holds one column per item in orderedItems, in the same order, so a column index equals
        /// the item's index in that list.
        /// </summary>
        public Grid timelineGrid;

        /// <summary>
        /// Date-sorted working copy of the items, shared by every method. It is changed by
        /// collection events, read by the mode and scroll logic, and stays null until an
        /// ItemsSource is first set.
        /// </summary>
        private List<TimelineItem> orderedItems;

        /// <summary>
        /// Pixels per minute, set only by SetTimelineItems when the parent is a ScrollView; until
        /// then it is 0, so ScrollToDay scrolls to offset 0.
        /// </summary>
        private double oneMinuteWidth;

        public BelsavoSlotTimeline()
        {
            RowSpacing = 0;
            this.timelineGrid = new Grid();
            this.timelineGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.timelineGrid.VerticalOptions = LayoutOptions.End;
            this.timelineGrid.ColumnSpacing = 0;
            this.timelineGrid.RowSpacing = 0;
            // Placed in column 0, row 1 of the outer grid.
            this.Children.Add(this.timelineGrid, 0, 1);
        }

        public ICommand DeleteSlotCommand
        {
            get => (ICommand)this.GetValue(DeleteSlotCommandProperty);
            set => this.SetValue(DeleteSlotCommandProperty, value);
        }

        public ICommand SelectSlotCommand
        {
            get => (ICommand)this.GetValue(SelectSlotCommandProperty);
            set => this.SetValue(SelectSlotCommandProperty, value);
        }

        public ICommand EditModeCommand
        {
            get => (ICommand)this.GetValue(EditModeCommandProperty);
            set => this.SetValue(EditModeCommandProperty, value);
        }

        public ICommand DayChangedCommand
        {
            get => (ICommand)this.GetValue(DayChangedCommandProperty);
            set => this.SetValue(DayChangedCommandProperty, value);
        }

        public WeekDays CurrentDay
        {
            get => (WeekDays)this.GetValue(CurrentDayProperty);
            set => this.SetValue(CurrentDayProperty, value);
        }

        public TimelineViewMode TimelineViewMode
        {
            get => (TimelineViewMode)this.GetValue(TimelineViewModeProperty);
            set => this.SetValue(TimelineViewModeProperty, value);
        }

        public bool ShowHourTicks { get; set; }

        public double TimelineHeight
        {
            get => (double)this.GetValue(TimelineHeightProperty);
            set => this.SetValue(TimelineHeightProperty, value);
        }

        public ObservableCollection<TimelineItem> ItemsSource
        {
            get => (ObservableCollection<TimelineItem>)this.GetValue(ItemsSourceProperty);
            set => this.SetValue(ItemsSourceProperty, value);
        }

        /// <summary>
        /// Set when a slot is tapped in View mode, compared against later taps in Edit mode, and
        /// cleared by SetViewMode.
        /// </summary>
        public TimelineItem SelectedTimeSlot { get; set; }

        /// <summary>
        /// Routes every mode change, including the ones SelectTimeSlot makes itself, to SetMode.
        /// </summary>
        private static void OnTimelineModeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is BelsavoSlotTimeline timelineView)
            {
                if (newValue == null)
                {
                    return;
                }

                timelineView.SetMode((TimelineViewMode)newValue);
            }
        }

        private static void OnCurrentDayChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is BelsavoSlotTimeline timelineView)
            {
                if (newValue == null)
                {
                    return;
                }

                timelineView.SetCurrentDay();
            }
        }

        /// <summary>
        /// The 100 ms wait runs off the UI thread, and the scroll itself is marshalled back to the
        /// main thread. When SafeAddItems calls this, the scroll is queued after the rebuild that
        /// was already posted, so oneMinuteWidth is normally set by the time it runs.
        /// </summary>
        private async void SetCurrentDay()
        {
            await Task.Delay(100);
            Device.BeginInvokeOnMainThread(() =>
            {
                this.ScrollToDay();
            });
        }

        /// <summary>
        /// Detaches from the previous collection before attaching to the new one, so only one
        /// collection drives rebuilds.
        /// </summary>
        private static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is BelsavoSlotTimeline timelineView)
            {
                if (oldValue != null)
                {
                    (oldValue as ObservableCollection<TimelineItem>).CollectionChanged -= timelineView.OnItemsSourceCollectionChanged;
                }

                if (newValue != null)
                {
                    var observable = newValue as ObservableCollection<TimelineItem>;
                    observable.CollectionChanged += timelineView.OnItemsSourceCollectionChanged;
                    // A snapshot list is passed, so the sort in AddTimelineItems never reorders
                    // the bound collection.
                    var items = observable.ToList();
                    timelineView.AddTimelineItems(items);
                }
            }
        }

        /// <summary>
        /// Keeps orderedItems in step with the bound collection, then always triggers a full
        /// rebuild. It relies on orderedItems already existing, which AddTimelineItems ensured when
        /// the collection was attached.
        /// </summary>
        public void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        foreach (var newItem in e.NewItems)
                        {
                            this.orderedItems.Add((TimelineItem)newItem);
                        }
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:
                    if (e.OldItems != null)
                    {
                        foreach (var oldItem in e.OldItems)
                        {
                            this.orderedItems.Remove((TimelineItem)oldItem);
                        }
                    }

                    break;
                case NotifyCollectionChangedAction.Replace:
                    if (e.OldItems != null)
                    {
                        foreach (var oldItem in e.OldItems)
                        {
                            this.orderedItems.Remove((TimelineItem)oldItem);
                        }
                    }

                    if (e.NewItems != null)
                    {
                        foreach (var newItem in e.NewItems)
                        {
                            this.orderedItems.Add((TimelineItem)newItem);
                        }
                    }

                    break;
                case NotifyCollectionChangedAction.Reset:
                    // Reset carries no item lists, so the list is copied again from the sender; a
                    // sender that is not the expected collection yields an empty list.
                    this.orderedItems = (sender as ObservableCollection<TimelineItem>)?.ToList() ?? new List<TimelineItem>();
                    break;
            }

            // Added items are appended unsorted, and AddTimelineItems re-sorts them and rebuilds
            // every column; Move only triggers the rebuild.
            this.AddTimelineItems(this.orderedItems);
        }

        /// <summary>
        /// Only scrolls when the direct parent is a ScrollView, animating horizontally to the given
        /// pixel offset with a vertical offset of 0.
        /// </summary>
        public async void ScrollTo(double position)
        {
            if (this.Parent is ScrollView sv)
            {
                await sv.ScrollToAsync(position, 0, true);
            }
        }

        /// <summary>
        /// Sorts by Date into a new list that replaces orderedItems, then hands the grid work to a
        /// background task that posts it back to the main thread.
        /// </summary>
        public void AddTimelineItems(List<TimelineItem> items)
        {
            this.orderedItems = items.OrderBy(p => p.Date).ToList();

            Task.Run(() =>
            {
                SafeAddItems();
            });
        }

        /// <summary>
        /// Runs on a thread-pool thread. The grid changes are posted to the main thread first, and
        /// only then is the delayed scroll to CurrentDay started.
        /// </summary>
        private void SafeAddItems()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                this.SetTimelineItems();
            });

            SetCurrentDay();
        }

        /// <summary>
        /// Rebuilds every column from scratch, so buttons are recreated and any per-button styling
        /// from an earlier edit is lost.
        /// </summary>
        private void SetTimelineItems()
        {
            // Min and Max throw on an empty list, so an empty ItemsSource only clears the grid.
            if (this.orderedItems.Count == 0)
            {
                this.timelineGrid.Children.Clear();
                this.timelineGrid.ColumnDefinitions.Clear();
                return;
            }

            DateTime timelineStart = this.orderedItems.Min(p => p.Date);
            DateTime timelineEnd = this.orderedItems.Max(p => p.Date);

            this.timelineGrid.Children.Clear();
            this.timelineGrid.ColumnDefinitions.Clear();

            // Nothing is laid out unless the parent is a ScrollView, because the column widths
            // depend on its width.
            if (this.Parent is ScrollView sv)
            {
                // The scroll view's visible width spans 540 minutes; for example, a
                // 1080-pixel-wide view gives 2 pixels per minute.
                this.oneMinuteWidth = sv.Width / 540;
                for (int i = 0; i < this.orderedItems.Count(); i++)
                {
                    double timeSlotMinutes = 0;
                    // Each column is as wide as the minutes until the next item's Date. The last
                    // item falls back to timelineEnd, which is its own Date, so its column width
                    // is 0. Example: items at 06:00 and 08:30 at 2 px/min give the first column
                    // 150 × 2 = 300 px.
                    DateTime nextTimeSlot = timelineEnd;
                    if (i < (this.orderedItems.Count() - 1))
                    {
                        nextTimeSlot = this.orderedItems[i + 1].Date;
                    }

                    timeSlotMinutes = (nextTimeSlot - this.orderedItems[i].Date).TotalMinutes;
                    this.AddTimelineItem(this.orderedItems[i], this.oneMinuteWidth * timeSlotMinutes);
                }

                // Unsubscribing first keeps repeated rebuilds from attaching the scroll handler
                // more than once.
                sv.Scrolled -= this.Sv_Scrolled;
                sv.Scrolled += this.Sv_Scrolled;
            }
        }

        /// <summary>
        /// Maps CurrentDay to a whole-day minute offset from the left edge of the grid, with Monday
        /// at 0; for example, Wednesday is 2 × 24 × 60 = 2880 minutes. That offset is then
        /// converted to pixels with oneMinuteWidth.
        /// </summary>
        private void ScrollToDay()
        {
            double position = 0;
            switch (this.CurrentDay)
            {
                case WeekDays.Monday:
                    {
                        position = 0;
                    }

                    break;
                case WeekDays.Tuesday:
                    {
                        position = 24 * 60;
                    }

                    break;
                case WeekDays.Wednesday:
                    {
                        position = 2 * 24 * 60;
                    }

                    break;
                case WeekDays.Thursday:
                    {
                        position = 3 * 24 * 60;
                    }

                    break;
                case WeekDays.Friday:
                    {
                        position = 4 * 24 * 60;
                    }

                    break;
                case WeekDays.Saturday:
                    {
                        position = 5 * 24 * 60;
                    }

                    break;
                case WeekDays.Sunday:
                    {
                        position = 6 * 24 * 60;
                    }

                    break;
            }

            // Skipped when there are no items, since no columns exist to scroll over.
            if (this.orderedItems != null && this.orderedItems.Count > 0)
            {
                DateTime timelineStart = this.orderedItems.Min(p => p.Date);
                this.ScrollTo(position * this.oneMinuteWidth);
            }
        }

        /// <summary>
        /// Reverses ScrollToDay: the pixel offset is turned back into minutes and added to the
        /// earliest item's Date. Example: ScrollX 3000 at 2 px/min is 1500 minutes, so a timeline
        /// starting Monday 00:00 reports the day of Tuesday 01:00.
        /// </summary>
        private void Sv_Scrolled(object sender, ScrolledEventArgs e)
        {
            if (this.TimelineViewMode == TimelineViewMode.View && this.orderedItems != null && this.orderedItems.Count > 0)
            {
                var scrollX = e.ScrollX;
                DateTime timelineStart = this.orderedItems.Min(p => p.Date);
                var minutesValue = scrollX / this.oneMinuteWidth;
                var weekDay = WeekDaysUtils.ConvertToWeekDay(timelineStart.AddMinutes(minutesValue).DayOfWeek);
                if (this.DayChangedCommand != null)
                {
                    this.DayChangedCommand.Execute(weekDay);
                }
            }
        }

        /// <summary>
        /// Shows whole hours as "HH" and other times as "HH:mm"; for example, 07:00 gives "07" and
        /// 07:30 gives "07:30".
        /// </summary>
        private string GetHourString(TimelineItem timelineItem)
        {
            string hourString = timelineItem.Date.ToString("HH");
            if (timelineItem.Date.Minute != 0)
            {
                hourString = timelineItem.Date.ToString("HH:mm");
            }

            return hourString;
        }

        /// <summary>
        /// Appends one column of the given width and stacks three views in it: the slot button, a
        /// 1-pixel white bar at its left edge, and the label with the item's start hour.
        /// </summary>
        private void AddTimelineItem(TimelineItem item, double gridWidth)
        {
            int currentIndex = 0;
            this.timelineGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = gridWidth });

            // The column was just added, so this is always the index of the last column.
            if (this.timelineGrid.ColumnDefinitions.Count > 0)
            {
                currentIndex = this.timelineGrid.ColumnDefinitions.Count - 1;
            }

            // The button's BindingContext is the item, so the bindings below read IsEnabled,
            // LabelTimeSlot and LabelAlignment from it, and SelectTimeSlot later reads the item
            // back from this context.
            var button = new DefaultButton(ImageOrientation.CenterHorizontal)
            {
                BackgroundColor = item.Background,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Text = item.Label,
                TextColor = Color.White,
                FontSize = 25,
                BindingContext = item,
                SendContext = true,
            };

            // Height follows the control's TimelineHeight, so SetEditMode and SetViewMode resize
            // every button at once.
            button.SetBinding(HeightRequestProperty, new Binding("TimelineHeight", source: this));
            button.SetBinding(DefaultButton.IsEnabledProperty, "IsEnabled");
            button.SetBinding(DefaultButton.TextVisibleProperty, "IsEnabled");
            // This binding takes over Text, so the slot shows LabelTimeSlot, which SetViewMode
            // empties and SetEditMode fills for the neighbours.
            button.SetBinding(DefaultButton.TextProperty, "LabelTimeSlot");
            button.SetBinding(DefaultButton.FirstTextAlignmentProperty, "LabelAlignment");
            // SelectTimeSlot expects the button as its parameter and does nothing for any other
            // value.
            button.ClickCommand = new Command(this.SelectTimeSlot);
            this.timelineGrid.Children.Add(button, currentIndex, 0);

            var index = this.orderedItems.IndexOf(item) - 1;
            bool isPreviousSameLevel = index >= 0 ? item.TemperaturePreset == this.orderedItems[index].TemperaturePreset : false;

            var border = new Grid
            {
                WidthRequest = 1,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 0, 0, 0),
            };
            border.SetBinding(HeightRequestProperty, new Binding("TimelineHeight", converter: new TimeslotBarHeightConverter(), source: this));
            this.timelineGrid.Children.Add(border, currentIndex, 0);

            var hourLabel = new LabelLibPages
            {
                Text = this.GetHourString(item),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(2, 0, 3, 0),
                LineBreakMode = LineBreakMode.NoWrap,
            };
            this.timelineGrid.Children.Add(hourLabel, currentIndex, 0);
        }

        /// <summary>
        /// Works as a two-tap state machine; disabled buttons are ignored. In View mode, a tap
        /// selects the slot and enters Edit. In Edit mode, tapping the selected slot again asks for
        /// deletion, tapping an enabled neighbour reports it through GetSlot, and a tap without a
        /// selection returns to View.
        /// </summary>
        private void SelectTimeSlot(object sender)
        {
            var button = sender as DefaultButton;
            if (button != null)
            {
                if (button.IsEnabled)
                {
                    var recievedTimeSlot = button.BindingContext as TimelineItem;
                    this.VerticalOptions = LayoutOptions.Center;
                    switch (this.TimelineViewMode)
                    {
                        case TimelineViewMode.View:
                            {
                                // SelectedTimeSlot must be assigned before the mode switch,
                                // because the mode change runs SetEditMode, which does nothing
                                // without a selection.
                                this.SelectedTimeSlot = recievedTimeSlot;
                                this.TimelineViewMode = TimelineViewMode.Edit;
                                button.SetEditMode();
                                if (this.EditModeCommand != null)
                                {
                                    this.EditModeCommand.Execute(recievedTimeSlot);
                                }
                            }

                            break;
                        case TimelineViewMode.Edit:
                            {
                                if (recievedTimeSlot == this.SelectedTimeSlot)
                                {
                                    if (this.DeleteSlotCommand != null)
                                    {
                                        this.DeleteSlotCommand.Execute(recievedTimeSlot);
                                    }
                                }
                                else if (this.SelectedTimeSlot != null && recievedTimeSlot != this.SelectedTimeSlot)
                                {
                                    // Both indexes come from orderedItems, which matches the
                                    // column order.
                                    int idx = this.orderedItems.IndexOf(recievedTimeSlot);
                                    int idxCurrent = this.orderedItems.IndexOf(this.SelectedTimeSlot);
                                    var keyValuePair = this.GetSlot(idx, idxCurrent);
                                    button.SetViewMode();
                                    if (this.SelectSlotCommand != null)
                                    {
                                        this.SelectSlotCommand.Execute(keyValuePair);
                                    }
                                }
                                else
                                {
                                    // Switching to View runs SetViewMode, which re-enables all
                                    // slots and clears SelectedTimeSlot again.
                                    this.SelectedTimeSlot = recievedTimeSlot;
                                    this.TimelineViewMode = TimelineViewMode.View;
                                    if (this.EditModeCommand != null)
                                    {
                                        this.EditModeCommand.Execute(null);
                                    }
                                }
                            }

                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the slot on the right of the boundary between the tapped and selected slots,
        /// with true when that right-hand slot is the selected one. Example: with the selection at
        /// 3, tapping 2 gives (item 3, true) and tapping 4 gives (item 4, false).
        /// </summary>
        private KeyValuePair<TimelineItem, bool> GetSlot(int idx, int idxCurrent)
        {
            TimelineItem slot = null;
            bool update = false;
            if (idx < idxCurrent)
            {
                slot = this.orderedItems[idxCurrent];
                update = true;
            }
            else
            {
                slot = this.orderedItems[idx];
            }

            return new KeyValuePair<TimelineItem, bool>(slot, update);
        }

        private void SetMode(TimelineViewMode mode)
        {
            switch (mode)
            {
                case TimelineViewMode.View:
                    this.SetViewMode();
                    break;
                case TimelineViewMode.Edit:
                    this.SetEditMode();
                    break;
            }
        }

        /// <summary>
        /// Raises the timeline to 80, enables only the two neighbours of the selection and disables
        /// the rest. The left neighbour shows the selected slot's label time aligned to its end,
        /// the right neighbour shows its own label time aligned to its start, and the selected
        /// slot's label is centred.
        /// </summary>
        private void SetEditMode()
        {
            if (this.SelectedTimeSlot != null)
            {
                var slotIndex = this.orderedItems.IndexOf(this.SelectedTimeSlot);
                this.TimelineHeight = 80;
                for (int i = 0; i < this.orderedItems.Count(); i++)
                {
                    if (i != slotIndex)
                    {
                        if (i == slotIndex - 1 || i == slotIndex + 1)
                        {
                            this.orderedItems[i].IsEnabled = true;

                            if (i == slotIndex - 1)
                            {
                                if ((i + 1) < this.orderedItems.Count)
                                {
                                    this.orderedItems[i].LabelTimeSlot = this.orderedItems[i + 1].GetLabelTime();
                                    this.orderedItems[i].LabelAlignment = LayoutOptions.End;
                                }
                            }

                            if (i == slotIndex + 1)
                            {
                                this.orderedItems[i].LabelTimeSlot = this.orderedItems[i].GetLabelTime();
                                this.orderedItems[i].LabelAlignment = LayoutOptions.Start;
                            }
                        }
                        else
                        {
                            this.orderedItems[i].IsEnabled = false;
                        }
                    }
                    else
                    {
                        this.orderedItems[i].LabelAlignment = LayoutOptions.Center;
                    }
                }
            }
        }

        /// <summary>
        /// Restores the default state: every slot enabled with an empty label, no selection, a
        /// height of 60, and each button's own view styling.
        /// </summary>
        private void SetViewMode()
        {
            for (int i = 0; i < this.orderedItems.Count(); i++)
            {
                this.orderedItems[i].IsEnabled = true;
                this.orderedItems[i].LabelTimeSlot = string.Empty;
            }

            this.SelectedTimeSlot = null;
            this.TimelineHeight = 60;
            if (this.timelineGrid != null)
            {
                foreach (var child in this.timelineGrid.Children)
                {
                    if (child is DefaultButton)
                    {
                        (child as DefaultButton).SetViewMode();
                    }
                }
            }
        }
    }
}
