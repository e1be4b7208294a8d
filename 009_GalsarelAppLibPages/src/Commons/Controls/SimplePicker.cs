/*
 * A time picker that shows Time as text in an hours label, a minutes label and, in 12-hour form,
 * an AM/PM label. Setting Time triggers OnNewTimeChanged, which rewrites the labels. The up and
 * down buttons work the other way: they parse the label text back into a DateTime, shift it by 15
 * minutes and assign the result's time of day to Time, which refreshes the labels. Show24Hour asks
 * the device service on every read, for both formatting and parsing.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Commons.Controls
{
	public class SimplePicker : Grid
	{		
		/// <summary>
		/// Taken from the current culture in the constructor.
		/// </summary>
		public NumberFormatInfo NumberFormat;

		/// <summary>
		/// Holds only a time of day: both buttons assign a DateTime's TimeOfDay, which is always
		/// under 24 hours.
		/// </summary>
		public static readonly BindableProperty TimeProperty = BindableProperty.Create (
		   propertyName: "Time",
			returnType: typeof(TimeSpan),
			declaringType: typeof(SimplePicker),
			defaultValue: TimeSpan.Zero,
			defaultBindingMode: BindingMode.TwoWay,
			propertyChanged: OnNewTimeChanged); 

		public static readonly BindableProperty HourColorProperty = 
            BindableProperty.Create(
		    propertyName: "HourColor",
		    returnType: typeof(Color),
		    declaringType: typeof(SimplePicker),
			defaultValue: Color.White,
		    defaultBindingMode: BindingMode.TwoWay);
        
		public static readonly BindableProperty MinuteColorProperty = 
            BindableProperty.Create(
		    propertyName: "MinuteColor",
		    returnType: typeof(Color),
		    declaringType: typeof(SimplePicker),
			defaultValue: Color.White,
		    defaultBindingMode: BindingMode.TwoWay);

		public static readonly BindableProperty AMColorProperty = 
            BindableProperty.Create(
		    propertyName: "AMColor",
		    returnType: typeof(Color),
		    declaringType: typeof(SimplePicker),
			defaultValue: Color.White,
		    defaultBindingMode: BindingMode.TwoWay);

		public static readonly BindableProperty SeparatorProperty = 
            BindableProperty.Create(
		    propertyName: "Separator",
		    returnType: typeof(string),
		    declaringType: typeof(SimplePicker),
			defaultValue: ":",
		    defaultBindingMode: BindingMode.TwoWay);

		/// <summary>
		/// Resolved through DependencyService on each access, not cached.
		/// </summary>
		public bool Show24Hour => DependencyService.Get<Galsarel.App.Common.IDeviceUtils>().Is24Hour();

		public TimeSpan Time
		{
			get { return (TimeSpan)GetValue(TimeProperty); }
			set 
			{ SetValue(TimeProperty, value); }
		}

		public Color HourColor
		{
			get { return (Color)GetValue(HourColorProperty); }
			set 
			{ SetValue(HourColorProperty, value); }
		}

		public Color MinuteColor
		{
			get { return (Color)GetValue(MinuteColorProperty); }
			set 
			{ SetValue(MinuteColorProperty, value); }
		}

		public Color AMColor
		{
			get { return (Color)GetValue(AMColorProperty); }
			set 
			{ SetValue(AMColorProperty, value); }
		}

		public string Separator
		{
			get { return (string)GetValue(SeparatorProperty); }
			set
			{ SetValue(SeparatorProperty, value); }
		}

		LabelLibPages hoursList;
		LabelLibPages minutesList;
		LabelLibPages amList;

		public SimplePicker ()
		{
			VerticalOptions = LayoutOptions.Center;
			HorizontalOptions = LayoutOptions.Center;
			BackgroundColor = BelsavoColor.Gray45;
			HeightRequest = 92;
            WidthRequest = 300;
            RowSpacing = 0;
            ColumnSpacing = 0;

			NumberFormat = System.Globalization.CultureInfo.CurrentCulture.NumberFormat;

            // Right-aligned with a 22-unit right margin so the hours sit against the separator
            // column. Its height follows the picker's HeightRequest through the binding below.
            hoursList = new LabelLibPages()
            {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.End,
				VerticalTextAlignment = TextAlignment.Center, 
				Margin = new Thickness(0, 0, 22, 0), 
			};
            hoursList.FontSize = 29;

			hoursList.SetBinding (Label.TextColorProperty, new Binding ("HourColor", source: this));
			hoursList.SetBinding (Label.HeightRequestProperty, new Binding ("HeightRequest", source: this));
 
			minutesList = new LabelLibPages()
            {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.Center, 
				Margin = new Thickness(22, 0, 0, 0), 
			};
            minutesList.FontSize = 29;

			minutesList.SetBinding (Label.TextColorProperty, new Binding ("MinuteColor", source: this));
			minutesList.SetBinding (Label.HeightRequestProperty, new Binding ("HeightRequest", source: this));
 
			// Its text comes from Separator and its color from AMColor.
			var separator = new LabelLibPages () { HorizontalOptions = LayoutOptions.Center, FontSize = 29 };
			separator.SetBinding (Label.TextColorProperty, new Binding ("AMColor", source: this));
			separator.VerticalOptions = LayoutOptions.Center;
			separator.SetBinding (Label.TextProperty, new Binding ("Separator", source: this));

			// Shares column 2 with minutesList and sits at the right end of it, so the AM/PM text
			// overlays the same cell.
			amList = new LabelLibPages (){
				HorizontalOptions = LayoutOptions.End,
                FontSize = 29,
				BackgroundColor = Color.Transparent,
				Margin = new Thickness (0, 0, 30, 0),
			    VerticalOptions = LayoutOptions.Center,
			};
			amList.SetBinding (Label.TextColorProperty, new Binding ("AMColor", source: this));

			//UP

			var BtnUP = new DefaultButton(App.Common.ImageOrientation.Vertical) { VerticalOptions = LayoutOptions.Start, WidthRequest = 24, HeightRequest = 30, Source = "img_up.png", BackgroundColor = Color.Transparent, FullSize = true, 
				                Margin = new Thickness(20, 8, 0, 0), HorizontalOptions = LayoutOptions.Start };

			// The up and down image buttons overlay column 0 at its top-left and bottom-left, next
			// to the hours.
			BtnUP.Clicked += up_Clicked;

			var BtnDOWN = new DefaultButton(App.Common.ImageOrientation.Vertical) { VerticalOptions = LayoutOptions.End, WidthRequest = 24, HeightRequest = 30, Source = "img_down.png", BackgroundColor = Color.Transparent, FullSize = true, 
				                Margin = new Thickness(20, 0, 0, 8), HorizontalOptions = LayoutOptions.Start };

			BtnDOWN.Clicked += down_Clicked;

			Children.Add (hoursList, 0, 0);

			Children.Add (separator, 1, 0);
			Children.Add (minutesList, 2, 0);
			Children.Add(amList, 2, 0);

			Children.Add(BtnUP, 0, 0);
			Children.Add(BtnDOWN, 0, 0);

			// Columns 0 and 2 share the remaining width equally, and the middle column sizes to
			// the separator text.
			ColumnDefinitions = new ColumnDefinitionCollection { 
				new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) }, 
				new ColumnDefinition { Width = GridLength.Auto }, 
				new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) }, 
			};

			// Fills the labels with the initial Time. Passing null as the old value makes the
			// equality check in OnNewTimeChanged fail, so the labels are written even though Time
			// is still TimeSpan.Zero. This must run after the labels are created.
			OnNewTimeChanged (this, null, Time);
		}

		/// <summary>
		/// The parsed string has no date, so TryParse gives it today's date. Adding 15 minutes can
		/// move it at most into tomorrow, and then the else branch keeps the wrapped time of day,
		/// so 23:50 becomes 00:05. DateTime.Today.TimeOfDay is midnight. Nothing happens when the
		/// labels fail to parse.
		/// </summary>
		void up_Clicked(object sender, EventArgs e)
		{
			DateTime? time = GetTimeFromLabels ();
			if (time.HasValue) 
			{
				var newtime = time.Value.AddMinutes (15);
				var tomorrow = DateTime.Today.AddDays (1);
				if (newtime.Date > DateTime.Today && newtime.Date != tomorrow) {
					Time = DateTime.Today.TimeOfDay;
				} else {
					Time = newtime.TimeOfDay;
				}
			}
		}

		/// <summary>
		/// Mirrors up_Clicked with minus 15 minutes. For example, 00:10 becomes 23:55 of yesterday,
		/// and its time of day, 23:55, is kept.
		/// </summary>
		void down_Clicked(object sender, EventArgs e)
		{
			DateTime? time = GetTimeFromLabels ();
			if (time.HasValue) 
			{
				var newtime = time.Value.AddMinutes (-15);
				var yesterday = DateTime.Today.AddDays (-1);
				if (newtime.Date < DateTime.Today && newtime.Date != yesterday) {
					Time = DateTime.Today.TimeOfDay;
				} else {
					Time = newtime.TimeOfDay;
				}
			}
		}

		/// <summary>
		/// Writes Time only when the parsed value differs, so no property change is raised for an
		/// equal value.
		/// </summary>
		private void SetTime()
		{
			DateTime? time = GetTimeFromLabels ();
			if (time.HasValue) 
			{
				if (Time != time.Value.TimeOfDay) {
					Time = time.Value.TimeOfDay;
				}
			}
		}

		/// <summary>
		/// Returns null when the labels do not parse. The labels are filled from Time when the
		/// control is built, so they are never empty. In 12-hour form the
		/// fixed "AM"/"PM" text is parsed with the invariant culture.
		/// </summary>
		private DateTime? GetTimeFromLabels()
		{
				string TimeString = "";
			DateTime? time = null;

			if (Show24Hour) {
				// In 24-hour form this builds a string like "09:05"; in 12-hour form one like
				// "2:05 PM", which parses to 14:05.
				TimeString = string.Format ("{0}:{1}", hoursList.Text, minutesList.Text);
			} else {
				TimeString = string.Format ("{0}:{1} {2}", hoursList.Text, minutesList.Text, amList.Text);
			}

			DateTime newTime;
			if (!String.IsNullOrEmpty (TimeString)) 
			{
				if (DateTime.TryParse (TimeString, CultureInfo.InvariantCulture, DateTimeStyles.None, out newTime)) {
					time = newTime;
				}
			}
			return time;
		}

        public void SetMinuteStep(int min)
        {
            
        }

		/// <summary>
		/// Skips calls where the value did not change. Minutes are always two digits. In 12-hour
		/// form, hours 13 to 23 drop by 12 and hours up to 12 are kept, so 14:05 shows "2", "05",
		/// "PM" and 12:30 shows "12", "30", "PM". In 24-hour form hours are two digits and the AM
		/// label is empty.
		/// </summary>
		private static void OnNewTimeChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var picker = bindable as SimplePicker;
			if (picker != null && !Equals (oldValue, newValue)) 
			{
				string Hours="", Minutes="", AM = "";

				Minutes = picker.Time.Minutes.ToString ("00");
				if (picker.Show24Hour) {
					Hours = picker.Time.Hours.ToString ("00");
				} else {
					Hours = (picker.Time.Hours < 13) ? picker.Time.Hours.ToString() : (picker.Time.Hours - 12).ToString ();
				}

				if (!picker.Show24Hour) {
					AM = (picker.Time.Hours < 12) ? "AM" : "PM";
				}

				picker.hoursList.Text = Hours;
				picker.minutesList.Text = Minutes;
				picker.amList.Text = AM;
			}
		}
	}
}
