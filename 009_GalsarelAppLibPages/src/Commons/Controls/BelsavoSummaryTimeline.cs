/*
 * Draws a horizontal timeline of coloured segments ordered by date, with a text row underneath.
 * Each segment's column width is proportional to the time until the next item. Assigning
 * ItemsSource sorts the items into orderedItems. A background task then waits until timelineGrid
 * has a measured width, and SetTimelineItems rebuilds every column on the main thread.
 * TimelineHeight drives the inner grid's HeightRequest. ShowTemperatureText chooses between plain
 * coloured boxes and boxes with a temperature label, but segments already built are not rebuilt
 * when it changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Commons.Controls {
	public class BelsavoSummaryTimeline : Grid {

		LabelLibPages labelText;

		public static readonly BindableProperty TimelineHeightProperty =
			BindableProperty.Create (
				propertyName: "TimelineHeight",
				returnType: typeof (Double),
				declaringType: typeof (BelsavoSummaryTimeline),
				defaultValue: 60.0,
				defaultBindingMode: BindingMode.OneWay,
				propertyChanged: OnTimelineHeightChanged);

		public Double TimelineHeight {
			get => (Double)GetValue (TimelineHeightProperty);
			set => SetValue (TimelineHeightProperty, value);
		}

		/// <summary>
		/// The cast assumes the property is only ever attached to this control.
		/// </summary>
		public static void OnTimelineHeightChanged (BindableObject bindable, Object oldValue, Object newValue) {
			((BelsavoSummaryTimeline)bindable).timelineGrid.HeightRequest = (Double)newValue;
		}

		public static BindableProperty ItemsSourceProperty = BindableProperty.Create<BelsavoSummaryTimeline, IList<TimelineItem>> (o => o.ItemsSource, default (IList<TimelineItem>), BindingMode.TwoWay, propertyChanged: OnItemsSourceChanged);

		public IList<TimelineItem> ItemsSource {
			get => (IList<TimelineItem>)GetValue (ItemsSourceProperty);
			set => SetValue (ItemsSourceProperty, value);
		}

		/// <summary>
		/// The callback routes bound values through the LabelText setter so that they also reach
		/// labelText.
		/// </summary>
		public static BindableProperty LabelTextProperty = BindableProperty.Create<BelsavoSummaryTimeline, String> (o => o.LabelText, default (String), BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => {
			((BelsavoSummaryTimeline)bindable).LabelText = newValue;
		});

		public String LabelText {
			get => (String)GetValue (LabelTextProperty);
			set {
				SetValue (LabelTextProperty, value);
				labelText.Text = value;
			}
		}

		/// <summary>
		/// Chooses a fixed 25-point temperature font in AddTimelineItem instead of the platform
		/// default size.
		/// </summary>
		private Boolean detailView = true;

		private Boolean showTemperatureText = true;
		public Boolean ShowTemperatureText {
			get => showTemperatureText;
			set {
				showTemperatureText = value;
				// With text hidden, the timeline spans both rows and covers the label row.
				if (!showTemperatureText) {
					Grid.SetRowSpan (timelineGrid, 2);
				}else {
					Grid.SetRowSpan (timelineGrid, 1);
				}
			}
		}

		public Grid timelineGrid;
		List<TimelineItem> orderedItems;

		public BelsavoSummaryTimeline () {
			RowDefinitions.Add (new RowDefinition () { Height = GridLength.Auto });
			RowDefinitions.Add (new RowDefinition () { Height = new GridLength (25) });
			RowSpacing = 0;

			labelText = new LabelLibPages ();
			labelText.VerticalOptions = LayoutOptions.Start;
			labelText.FontSize = Device.GetNamedSize (NamedSize.Small, typeof (Label));
			labelText.HorizontalOptions = LayoutOptions.Center;
			labelText.VerticalTextAlignment = TextAlignment.Start;

			timelineGrid = new Grid ();
			timelineGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
			timelineGrid.VerticalOptions = LayoutOptions.CenterAndExpand;
			timelineGrid.ColumnSpacing = 0;
			timelineGrid.RowSpacing = 0;
			timelineGrid.HeightRequest = 60;

			Children.Add (timelineGrid, 0, 0);
			Children.Add (labelText, 0, 1);

			labelText.TextColor = ThermoColor.CoolAntigelo;
		}

		/// <summary>
		/// A null list is ignored, so the previous segments stay on screen.
		/// </summary>
		static void OnItemsSourceChanged (BindableObject bindable, IList<TimelineItem> oldValue, IList<TimelineItem> newValue) {
			var control = bindable as BelsavoSummaryTimeline;
			if (control is null)
				return;
			if (newValue is null)
				return;
			control.AddTimelineItems (newValue);
		}

		public void SetLabelText (String text, Color color) {
			labelText.Text = text;
			labelText.TextColor = color;
		}

		public void AddTimelineItems (IList<TimelineItem> items) {

			// This snapshot is what SafeAddItems later renders, so a newer assignment replaces it
			// before drawing.
			orderedItems = items.OrderBy (p => p.Date).ToList ();

			Task.Run (() => {
				SafeAddItems ();
			});

		}

		async void SafeAddItems () {

			// Width stays -1 until the first layout pass, so this polls every 100 ms until real
			// widths can be computed.
			while (timelineGrid.Width == -1)
				await Task.Delay (100);

			// Children and column definitions are changed on the main thread.
			Device.BeginInvokeOnMainThread (() => {
				SetTimelineItems ();
			});

		}

		void SetTimelineItems () {
			if (orderedItems is null || orderedItems.Count == 0)
				return;

			var min = orderedItems.Min (p => p.Date);
			var max = orderedItems.Max (p => p.Date);

			timelineGrid.Children.Clear ();
			timelineGrid.ColumnDefinitions.Clear ();

			#region Bug Android Binding
			// On Android the inner grid is removed and re-added at cell (0,0) before its columns
			// are rebuilt.
			if (Device.RuntimePlatform == "Android") {
				Children.Remove (timelineGrid);
				Children.Add (timelineGrid, 0, 0);
			}
			#endregion

			// One day maps to the full grid width. For example, with items at 08:00 and 14:00 and
			// a width of 360, the first diff is 360/1440 = 0.25, giving 90 units.
			for (Int32 i = 0; i < orderedItems.Count (); i++) {
				Double diff = 0;
				// The last item ends at max, which is its own date, so its column gets zero width.
				DateTime end = max;
				if (i < orderedItems.Count () - 1)
					end = orderedItems[i + 1].Date;
				diff = (end - orderedItems[i].Date).TotalMinutes / (24 * 60);
				AddTimelineItem (orderedItems[i], timelineGrid.Width * diff);
			}

		}

		void AddTimelineItem (TimelineItem item, Double gridWidth) {

			var index = 0;
			timelineGrid.ColumnDefinitions.Add (new ColumnDefinition () { Width = new GridLength (gridWidth) });
			// The count is at least one right after the Add, so index is always the new last
			// column.
			if (timelineGrid.ColumnDefinitions.Count > 0)
				index = timelineGrid.ColumnDefinitions.Count - 1;

			if (!ShowTemperatureText) {
				timelineGrid.Children.Add (new BoxView () {
					BackgroundColor = item.Background,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand
				}, index, 0);
				return;
			}

			var temperatureLabel = new LabelTitleLibPages {
				LineBreakMode = LineBreakMode.NoWrap
			};
			// Segments 23 units wide or narrower get no text, so they show only their colour.
			if (gridWidth > 23)
				temperatureLabel.Text = item.LabelTemperature;
			temperatureLabel.TextColor = Color.White;
			if (detailView)
				temperatureLabel.FontSize = 25;
			else
				temperatureLabel.FontSize = Device.GetNamedSize (NamedSize.Default, typeof (Label));
			temperatureLabel.HorizontalTextAlignment = TextAlignment.Center;
			temperatureLabel.VerticalTextAlignment = TextAlignment.Center;
			temperatureLabel.HorizontalOptions = LayoutOptions.Center;
			temperatureLabel.VerticalOptions = LayoutOptions.Center;

			timelineGrid.Children.Add (new ContentView {
				BackgroundColor = item.Background,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Content = temperatureLabel
			}, index, 0);

		}


	}
}
