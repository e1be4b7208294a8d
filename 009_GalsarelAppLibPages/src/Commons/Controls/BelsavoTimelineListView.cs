/*
 * Shows TimelineItem slots as a horizontal row of tappable views and keeps the ScrollView that
 * contains it in step with a bound day and slot. The base HorizontalList builds one view per item
 * from the template set in the constructor, and each view binds to its item's properties and to
 * this control's TimelineHeight. Changing CurrentDay or CurrentSlot scrolls the parent ScrollView,
 * turning minutes into a position at oneMinWidth units per minute. In multi-day mode the
 * ScrollView's Scrolled event runs the same conversion backwards and reports the visible day
 * through DayChangedCommand. A tap on an item reaches SelectItemCommand through the base
 * SelectedItemChanged event.
 */
using Galsarel.App.Common;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Commons.Controls
{
    public class BelsavoTimelineListView : HorizontalList
    {
        /// <summary>
        /// Executed by Select with the tapped TimelineItem; nothing runs while it is null.
        /// </summary>
        public static readonly BindableProperty SelectItemCommandProperty = BindableProperty.Create("SelectSlotCommand", typeof(ICommand), typeof(BelsavoTimelineListView), null, BindingMode.OneWay);
        /// <summary>
        /// Height of every slot button. The template binds HeightRequest to it with this control as
        /// source, and SetMode overwrites it with 80 or 110 when TimelineViewMode changes.
        /// </summary>
        public static readonly BindableProperty TimelineHeightProperty = BindableProperty.Create("TimelineHeight", typeof(double), typeof(BelsavoTimelineListView), 80.0, BindingMode.OneWay);
        /// <summary>
        /// The changed callback only runs on a change, so the default View mode relies on
        /// TimelineHeight's matching default of 80.
        /// </summary>
        public static readonly BindableProperty TimelineViewModeProperty = BindableProperty.Create("TimelineViewMode", typeof(TimelineViewMode), typeof(BelsavoTimelineListView), TimelineViewMode.View, BindingMode.TwoWay, null, OnTimelineModeChanged);
        /// <summary>
        /// Setting a new day scrolls to the start of that day in multi-day mode, e.g. Wednesday
        /// goes to 2 × 1440 × 0.6 = 1728 units.
        /// </summary>
        public static readonly BindableProperty CurrentDayProperty = BindableProperty.Create("CurrentDay", typeof(WeekDays), typeof(BelsavoTimelineListView), WeekDays.Monday, BindingMode.TwoWay, null, OnCurrentDayChanged);
        /// <summary>
        /// A non-null slot scrolls the row to that slot's time of day.
        /// </summary>
        public static readonly BindableProperty CurrentSlotProperty = BindableProperty.Create("CurrentSlot", typeof(TimelineItem), typeof(BelsavoTimelineListView), null, BindingMode.TwoWay, null, OnCurrentSlotChanged);
        /// <summary>
        /// Receives the WeekDays value that Sv_Scrolled computes from the scroll offset.
        /// </summary>
        public static readonly BindableProperty DayChangedCommandProperty = BindableProperty.Create("DayChangedCommand", typeof(ICommand), typeof(BelsavoTimelineListView), null, BindingMode.OneWay);

        private DateTime last;
        /// <summary>
        /// Set by the first item grid that gets a BindingContext, so the Scrolled handler is
        /// attached at most once.
        /// </summary>
        private bool loaded;
        /// <summary>
        /// When true, ScrollTo, ScrollToDay and Sv_Scrolled return at once; ScrollToSlot does not
        /// check it.
        /// </summary>
        private readonly bool singleDayDisplay;
        /// <summary>
        /// Horizontal units per minute: one day is 1440 × 0.6 = 864 units wide, and every
        /// conversion between minutes and scroll position in this class uses it.
        /// </summary>
        private readonly double oneMinWidth = 0.6;

        public BelsavoTimelineListView(bool singleDayDisplay = true)
        {
            this.singleDayDisplay = singleDayDisplay;
            this.BackgroundColor = Color.Transparent;
            this.VerticalOptions = LayoutOptions.FillAndExpand;
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.RowSpacing = 0;
            this.ColumnSpacing = 0;
            this.Padding = 0;
            // Each item view is a two-by-two grid: a one-unit white bar spanning both rows on the
            // left, the hour label in the 20-unit top row and the slot button in the row below.
            ItemTemplate = new DataTemplate(() =>
            {
                var timeSlotButton = new DefaultButton(ImageOrientation.Right)
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.End,
                        TextColor = Color.White,
                        FontSize = 25,
                        SendContext = true,
                        Margin = 0,
                        Padding = 0,
                        RowSpacing = 0,
                        ColumnSpacing = 0
                    };
                timeSlotButton.SetViewMode();
                // Binds to this control rather than to the item, so every button follows
                // TimelineHeight.
                timeSlotButton.SetBinding(HeightRequestProperty, new Binding("TimelineHeight", source: this));
                // The bindings with no source read the TimelineItem that
                // HorizontalList.GetItemView sets as the grid's BindingContext.
                timeSlotButton.SetBinding(BackgroundColorProperty, new Binding("Background"));
                timeSlotButton.SetBinding(DefaultButton.TextVisibleProperty, new Binding("IsEnabled"));
                timeSlotButton.SetBinding(DefaultButton.TextProperty, new Binding("LabelTimeSlot"));
                timeSlotButton.SetBinding(DefaultButton.FirstTextAlignmentProperty, new Binding("LabelAlignment"));
                timeSlotButton.SetBinding(DefaultButton.ItemViewModeProperty, new Binding("TimelineViewMode"));
                timeSlotButton.SetBinding(WidthRequestProperty, new Binding("ItemWidth"));
                var barBorder = new Grid()
                {
                    WidthRequest = 1,
                    BackgroundColor = Color.White,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // The bar and the hour label show or hide together through the same LabelVisible
                // binding.
                barBorder.SetBinding(IsVisibleProperty, new Binding("LabelVisible"));
                var label = new LabelLibPages()
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    LineBreakMode = LineBreakMode.NoWrap
                };
                label.SetBinding(Label.TextProperty, new Binding("Date", converter: new DateTimeHourStringConverter()));
                label.SetBinding(IsVisibleProperty, new Binding("LabelVisible"));
                label.Margin = new Thickness(2, 0, 3, 0);
                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition() { Width = 1 },
                        new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) },
                    },
                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition() { Height = 20 },
                        new RowDefinition() { Height = GridLength.Auto },
                    },
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Padding = 0,
                    Margin = 0
                };
                grid.Children.Add(barBorder, 0, 0);
                grid.Children.Add(label, 1, 0);
                grid.Children.Add(timeSlotButton, 1, 1);
                Grid.SetRowSpan(barBorder, 2);
                // Every created grid is hooked, and the first one that receives an item attaches
                // the scroll handler.
                grid.BindingContextChanged += ContentGrid_BindingContextChanged;
                return grid;
            });
            ItemViewCreated += ContentGrid_ItemViewCreated;
            // The base class raises this event with the selected item as sender, which
            // ContentGrid_SelectedItemChanged relies on.
            SelectedItemChanged += ContentGrid_SelectedItemChanged;
        }

        public TimelineItem SelectedTimeSlot { get; set; }

        public ICommand SelectItemCommand
        {
            get { return (ICommand)GetValue(SelectItemCommandProperty); }
            set { SetValue(SelectItemCommandProperty, value); }
        }

        public double TimelineHeight
        {
            get
            {
                return (double)GetValue(TimelineHeightProperty);
            }
            set
            {
                SetValue(TimelineHeightProperty, value);
            }
        }

        public TimelineViewMode TimelineViewMode
        {
            get
            {
                return (TimelineViewMode)GetValue(TimelineViewModeProperty);
            }
            set
            {
                SetValue(TimelineViewModeProperty, value);
            }
        }

        public WeekDays CurrentDay
        {
            get
            {
                return (WeekDays)GetValue(CurrentDayProperty);
            }
            set
            {
                SetValue(CurrentDayProperty, value);
            }
        }

        public TimelineItem CurrentSlot
        {
            get
            {
                return (TimelineItem)GetValue(CurrentSlotProperty);
            }
            set
            {
                SetValue(CurrentSlotProperty, value);
            }
        }

        public ICommand DayChangedCommand
        {
            get { return (ICommand)GetValue(DayChangedCommandProperty); }
            set { SetValue(DayChangedCommandProperty, value); }
        }

        /// <summary>
        /// Direct cast: ItemsSource must be null or an ObservableCollection&lt;TimelineItem&gt;, or
        /// reading this throws InvalidCastException.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<TimelineItem> OrderedItems
        {
            get
            {
                return (System.Collections.ObjectModel.ObservableCollection<TimelineItem>)ItemsSource;
            }
        }

        /// <summary>
        /// A null slot is ignored, so clearing CurrentSlot leaves the scroll position where it is.
        /// </summary>
        private static void OnCurrentSlotChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var ctrl = bindable as BelsavoTimelineListView;

            if (ctrl != null)
            {
                if (newValue == null)
                {
                    return;
                }
                ctrl.SetCurrentSlot();
            }
        }

        private static void OnCurrentDayChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var ctrl = bindable as BelsavoTimelineListView;

            if (ctrl != null)
            {
                if (newValue == null)
                {
                    return;
                }
                ctrl.SetCurrentDay();
            }
        }

        /// <summary>
        /// Converts the scroll offset back to a day. The offset divided by oneMinWidth gives
        /// minutes after the earliest item's Date, e.g. scrollX 1000 gives 1666.7 minutes, which is
        /// 1 day 3 h 46.7 min later, so an earliest Date of Monday 00:00 reports Tuesday. The
        /// command runs on every Scrolled event, even when the day stays the same.
        /// </summary>
        private void Sv_Scrolled(object sender, ScrolledEventArgs e)
        {
            if (singleDayDisplay) { return; }
            if (OrderedItems != null && OrderedItems.Count > 0)
            {
                double scrollX = e.ScrollX;
                DateTime firstDay = OrderedItems.Min(p => p.Date);
                double minutes = scrollX / oneMinWidth;
                WeekDays currentDay = WeekDaysUtils.ConvertToWeekDay(firstDay.AddMinutes(minutes).DayOfWeek);
                DayChangedCommand?.Execute(currentDay);
            }
        }

        /// <summary>
        /// async void, so the property callback does not wait. After a 100 ms delay the scroll is
        /// posted to the main thread, where ScrollView calls must run.
        /// </summary>
        private async void SetCurrentSlot()
        {
            await Task.Delay(100);
            Device.BeginInvokeOnMainThread(() =>
            {
                ScrollToSlot();
            });
        }

        /// <summary>
        /// Uses the same delay and main-thread posting as SetCurrentSlot.
        /// </summary>
        private async void SetCurrentDay()
        {
            await Task.Delay(100);
            Device.BeginInvokeOnMainThread(() =>
            {
                ScrollToDay();
            });
        }

        /// <summary>
        /// Does nothing unless the direct Parent is a ScrollView; it scrolls horizontally only,
        /// with animation.
        /// </summary>
        public async void ScrollTo(double position)
        {
            if (singleDayDisplay) { return; }
            if (Parent is ScrollView sv)
            {
                await sv.ScrollToAsync(position, 0, true);
            }
        }

        /// <summary>
        /// Uses only the slot's time of day, not its date: 14:30 gives 14 × 60 + 30 = 870 minutes,
        /// and 870 × 0.6 = 522 units.
        /// </summary>
        private void ScrollToSlot()
        {
            double minutesPosition = (CurrentSlot.Date.Hour * 60) + CurrentSlot.Date.Minute;
            if (OrderedItems != null)
            {
                if (Parent is ScrollView sv)
                {
                    sv.ScrollToAsync(minutesPosition * oneMinWidth, 0, true);
                }
            }
        }

        private void ScrollToDay()
        {
            if (singleDayDisplay) { return; }
            // The day's minute offset times oneMinWidth gives the position, e.g. Thursday gives
            // 4320 × 0.6 = 2592 units.
            double minutes = GetMinutes();

            if (OrderedItems != null)
            {
                ScrollTo(minutes * oneMinWidth);
            }
        }

        /// <summary>
        /// Minutes from the start of the row to the start of CurrentDay, with Monday as 0, e.g.
        /// Friday gives 4 × 1440 = 5760. Positions line up with days only when the row begins on a
        /// Monday.
        /// </summary>
        private double GetMinutes()
        {
            double minutes = 0;

            switch (CurrentDay)
            {
                case WeekDays.Monday:
                    minutes = 0;
                    break;

                case WeekDays.Tuesday:
                    minutes = TimeSpan.FromDays(1).TotalMinutes;
                    break;

                case WeekDays.Wednesday:
                    minutes = TimeSpan.FromDays(2).TotalMinutes;
                    break;

                case WeekDays.Thursday:
                    minutes = TimeSpan.FromDays(3).TotalMinutes;
                    break;

                case WeekDays.Friday:
                    minutes = TimeSpan.FromDays(4).TotalMinutes;
                    break;

                case WeekDays.Saturday:
                    minutes = TimeSpan.FromDays(5).TotalMinutes;
                    break;

                case WeekDays.Sunday:
                    minutes = TimeSpan.FromDays(6).TotalMinutes;
                    break;
            }

            return minutes;
        }

        /// <summary>
        /// Only a TimelineItem reaches SelectItemCommand; any other sender, or a null command, is
        /// ignored.
        /// </summary>
        private void Select(object sender)
        {
            TimelineItem timeSlot = sender as TimelineItem;
            if (timeSlot != null)
            {
                if (SelectItemCommand != null)
                {
                    SelectItemCommand.Execute(timeSlot);
                }
            }
        }

        /// <summary>
        /// If idx is before idxCurrent, returns the item at idxCurrent flagged true; otherwise
        /// returns the item at idx flagged false. Both indexes must lie inside OrderedItems.
        /// </summary>
        private KeyValuePair<TimelineItem, bool> GetSlot(int idx, int idxCurrent)
        {
            TimelineItem getSlot = null;
            bool isCurrent = false;

            if (idx < idxCurrent)
            {
                getSlot = OrderedItems[idxCurrent];
                isCurrent = true;
            }
            else
            {
                getSlot = OrderedItems[idx];
            }

            return new KeyValuePair<TimelineItem, bool>(getSlot, isCurrent);
        }

        private static void OnTimelineModeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var ctrl = bindable as BelsavoTimelineListView;

            if (ctrl != null)
            {
                if (newValue == null)
                {
                    return;
                }
                ctrl.SetMode((TimelineViewMode)newValue);
            }
        }

        /// <summary>
        /// Any other mode leaves TimelineHeight unchanged.
        /// </summary>
        private void SetMode(TimelineViewMode mode)
        {
            switch (mode)
            {
                case TimelineViewMode.View:
                    TimelineHeight = 80;
                    break;

                case TimelineViewMode.Edit:
                    TimelineHeight = 110;
                    break;
            }
        }

        /// <summary>
        /// The sender is the selected item, not the control, so it is cast straight to
        /// TimelineItem.
        /// </summary>
        private void ContentGrid_SelectedItemChanged(object sender, EventArgs e)
        {
            if (sender != null)
            {
                TimelineItem item = sender as TimelineItem;
                Select(item);
            }
        }

        private void ContentGrid_ItemViewCreated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Attaches Sv_Scrolled once for the whole control. loaded is set even when Parent is not a
        /// ScrollView at that moment, so no later attempt is made.
        /// </summary>
        private void ContentGrid_BindingContextChanged(object sender, EventArgs e)
        {
            if (sender != null)
            {
                var grid = sender as Grid;
                var timeline = grid.BindingContext as TimelineItem;
                if (!loaded)
                {
                    loaded = true;
                    if (Parent is ScrollView sv)
                    {
                        sv.Scrolled += Sv_Scrolled;
                    }
                }
            }
        }
    }
}
