/*
 * A tappable dashboard tile for one thermostat, built as a Grid whose children bind by path to the
 * binding context. It has a name row, a temperature row and a bottom row where a mode image and a
 * program timeline share one cell, plus an overlay shown on connection problems. The bindable Mode
 * property switches layouts. None strips the bottom row and shrinks the grid to two rows, and any
 * other mode rebuilds the full layout from scratch if it had been stripped. Taps raise Clicked and
 * then run ClickCommand.
 */
using System;
using System.Windows.Input;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.LibPages.Localization;
using Xamarin.Forms;

namespace Galsarel.App.LibPages
{
	public class DashboardItemView : Grid
    {
		/// <summary>
		/// Binding paths for visibility; they match property names on DashboardItemViewModel.
		/// </summary>
		const string AreConnectionProblems = "AreConnectionProblems";
		const string IsProgram = "IsProgram";
		const string AreModalities = "AreModalities";

		private Image _image;
        private BelsavoSummaryTimeline _timeline;
		private LabelLibPages _internalTemperature;

		/// <summary>
		/// The click command property.
		/// </summary>
		public static readonly BindableProperty ClickCommandProperty =
			BindableProperty.Create
				("ClickCommand",
				typeof(ICommand),
				typeof(DashboardItemView),
				default(ICommand),
				BindingMode.TwoWay);

		/// <summary>
		/// The mode property.
		/// </summary>
		public static readonly BindableProperty ModeProperty =
			BindableProperty.Create
				("Mode",
				typeof(ThermostatViewMode),
				typeof(DashboardItemView),
				ThermostatViewMode.None,
				BindingMode.TwoWay,
				null,
				 (bindable, oldValue, newValue) =>
				 {
					 // Runs on every change of Mode, including values pushed through the two-way
					 // binding set in CreateControlLayout. None removes the bottom row's controls;
					 // any other value, e.g. Manual, restores them only if the image was removed
					 // earlier.
					 var control = bindable as DashboardItemView;
					 if (control != null)
					 {
						 var thermoMode = (ThermostatViewMode)newValue;
						 if (thermoMode == ThermostatViewMode.None)
							control.CreateAllHouseCommandOnLayout();
						 else
						 {
							control.CreateAllHouseCommandOffLayout();
						 }
				     
					 }
				 });

		/// <summary>
		/// Public delegate field, raised on tap before ClickCommand runs.
		/// </summary>
		public EventHandler Clicked;

		/// <summary>
		/// Initializes a new instance of the <see cref="LibPages.DashboardItemView"/> class.
		/// </summary>
		public DashboardItemView()
		{
			CreateControlLayout();
		}

		/// <summary>
		/// Gets or sets the click command.
		/// </summary>
		/// <value>The click command.</value>
		public ICommand ClickCommand
		{
			get
			{
				return (ICommand)GetValue(ClickCommandProperty);
			}
			set
			{
				SetValue(ClickCommandProperty, value);
			}
		}

		/// <summary>
		/// Builds the full three-row layout. CreateAllHouseCommandOffLayout also calls it after
		/// clearing children and gesture recognizers, so everything it adds is created anew on each
		/// call.
		/// </summary>
		void CreateControlLayout()
		{
			SetBinding(IsVisibleProperty, new Binding("IsVisible"));
			SetBinding(ModeProperty, new Binding("Mode"));

			RowSpacing = 0;
			ColumnSpacing = 0;
			Margin = new Thickness(0);
			VerticalOptions = LayoutOptions.Center;

			// Star heights 1:3:3 with zero spacing, so a tile 210 units high gives the name row 30
			// and each of the other two 90.
			RowDefinitions = new RowDefinitionCollection
			{
				new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) },
				new RowDefinition{ Height = new GridLength(3, GridUnitType.Star) },
				new RowDefinition{ Height = new GridLength(3, GridUnitType.Star) }
			};

            var thermostatNameLabel = new LabelLibPages
            {
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            thermostatNameLabel.SetBinding(Label.TextProperty, "Name");

			_internalTemperature = new LabelLibPages
			{
				FontSize = Device.OnPlatform<int>(43, 43, 43)
			};
			_internalTemperature.SetBinding(Label.TextProperty, "Temperature");
			// The temperature hides whenever AreConnectionProblems is true, when the disconnect
			// overlay takes its place.
			_internalTemperature.SetBinding(IsVisibleProperty, new Binding("AreConnectionProblems", converter: new NegationConverter()));
			_internalTemperature.HorizontalOptions = LayoutOptions.Center;
			_internalTemperature.VerticalTextAlignment = TextAlignment.Start;
			_internalTemperature.VerticalOptions = LayoutOptions.Start;

			_image = new Image()
			{
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Center
			};
			_image.SetBinding(Image.SourceProperty, "ImageSource");
			_image.SetBinding(IsVisibleProperty, new Binding(AreModalities));

			_timeline = new BelsavoSummaryTimeline
			{
				Padding = new Thickness(5, 5),
                TimelineHeight = 25,
				VerticalOptions = LayoutOptions.Start,
				ShowTemperatureText = false,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			_timeline.SetBinding(Galsarel.App.LibPages.Commons.Controls.BelsavoSummaryTimeline.ItemsSourceProperty, "Items");
			_timeline.SetBinding(IsVisibleProperty, new Binding(IsProgram));

			// Image and timeline share row 2, and only their IsVisible bindings (AreModalities,
			// IsProgram) decide which one shows; both can show at once.
			Children.Add(thermostatNameLabel, 0, 0);
			Children.Add(_internalTemperature, 0, 1);
			Children.Add(_image, 0, 2);
			Children.Add(_timeline, 0, 2);

			var tapGestureRecognizer = new TapGestureRecognizer();
			tapGestureRecognizer.Tapped += tapGestureRecognizer_Tapped;
			GestureRecognizers.Add(tapGestureRecognizer);

			// The overlay starts at row 1 with a span of 3, covering the temperature and bottom
			// rows while AreConnectionProblems is true.
			var disconnectLayout = CreateDisonnectLayout();
			Children.Add(disconnectLayout, 0, 1);
			disconnectLayout.SetBinding(IsVisibleProperty, new Binding(AreConnectionProblems));
			Grid.SetRowSpan(disconnectLayout, 3);
		}

		/// <summary>
		/// Leaves the name, temperature and disconnect overlay in place and drops the third row
		/// definition, giving a 1:3 split.
		/// </summary>
		void CreateAllHouseCommandOnLayout()
		{
            Children.Remove(_image);
			Children.Remove(_timeline);
            
			RowDefinitions = new RowDefinitionCollection
			{
				new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) },
				new RowDefinition{ Height = new GridLength(3, GridUnitType.Star) }
			};
		}

		void CreateAllHouseCommandOffLayout()
		{
			// A missing image means the stripped layout is active. Clearing GestureRecognizers
			// keeps the rebuilt layout from attaching a second tap handler. If the image is still
			// a child, nothing happens.
			if (Children.IndexOf(_image) == -1)
			{
				Children.Clear();
				GestureRecognizers.Clear();
				CreateControlLayout();
			}

		}

		/// <summary>
		/// Creates the disonnect layout.
		/// </summary>
		/// <returns>The disonnect layout.</returns>
		private Grid CreateDisonnectLayout()
		{
			// Two auto-height rows: a 25x25 spinner image above a white label with the localized
			// connection-problems text.
			var grid = new Grid() { RowSpacing = 0 };
			grid.Padding = new Thickness(10, 0, 10, 0);
			grid.VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true);
			grid.RowDefinitions = new RowDefinitionCollection()
			  {
				 new RowDefinition(){Height = new GridLength(1,GridUnitType.Auto)},
				 new RowDefinition(){Height = new GridLength(1,GridUnitType.Auto)},
			  };

			var image = new Image()
			{
				Margin = new Thickness(0, 12, 0, 6),
				WidthRequest = 25,
				HeightRequest = 25,
				BackgroundColor = Color.Transparent,
				Source = "disconnectedSpinner.png",
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.StartAndExpand
			};

			var reason = AppResources.CONNECTION_PROBLEMS;

			var label = new LabelLibPages()
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.StartAndExpand,
				Text = reason,
				TextColor = Color.White,
				FontSize = 15
			};

			grid.Children.Add(image, 0, 0);
			grid.Children.Add(label, 0, 1);

			return grid;
		}

		void tapGestureRecognizer_Tapped (object sender, EventArgs e)
		{
			// A disabled tile ignores taps, and the command gets a null parameter for both
			// CanExecute and Execute.
			if (IsEnabled)
			{
				Clicked?.Invoke(this, e);

				if (ClickCommand != null && ClickCommand.CanExecute(null))
					ClickCommand.Execute(null);
			}
        }

		public ThermostatViewMode Mode
		{
			get { return (ThermostatViewMode)GetValue(ModeProperty); }
			set { SetValue(ModeProperty, value); }
		}
	}
}
