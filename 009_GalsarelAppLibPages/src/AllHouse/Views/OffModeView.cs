/*
 * Builds a page where the user picks a day and a time and confirms a whole-house off request. All
 * of its data is bound to an OffModeViewModel resolved from the container. The constructor lays
 * out buttons in a fixed-row grid inside a scroll view, over a background image. The day and time
 * picker dialogs are created only in OnAppearing and torn down in OnDisappearing, so click
 * handlers must check them for null. Picker OK handlers write the chosen values back into the view
 * model, and a bindable connection flag swaps toolbar items and controls the disconnected overlay.
 */
using Autofac;

using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.AllHouse.ViewModels;
using Galsarel.App.LibPages.Commons;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Controls.Buttons;
using Galsarel.App.LibPages.Commons.Controls.Pickers;
using Galsarel.App.LibPages.Commons.Controls.Views;
using Galsarel.App.LibPages.Commons.Infrastructure;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.ViewModel;
using System;
using System.Collections.ObjectModel;

using Xamarin.Forms;
using Localization = Galsarel.App.LibPages.Localization;

namespace Galsarel.App.LibPages.AllHouse.Views
{
	public class OffModeView : ViewBase
	{
		#region Constants

		/// <summary>
		/// Binding paths on the view model; each must match a view model property name exactly, or
		/// the binding finds no value.
		/// </summary>
		private const string DayItems = "DayItems";
		private const string SelectedDay = "SelectedDay";
		private const string AllGwHaveConnectionProblems = "AllGwHaveConnectionProblems";
		private const string IsTimeEnabledAndConnected = "IsTimeEnabledAndConnected";

		#endregion

		#region BindableProperty declaration

		/// <summary>
		/// Bound in the constructor to AllGwHaveConnectionProblems; each change runs
		/// OnIsDisconnectedVisible, which updates the toolbar and overlay.
		/// </summary>
		public static readonly BindableProperty IsDisconnectedVisibleProperty =
			BindableProperty.Create( "AreConnectionProblems", typeof( bool ), typeof( OffModeView ), false,
				BindingMode.OneWay, null, OnIsDisconnectedVisible );

		#endregion

		#region Variables

		/// <summary>
		/// The same instance serves as BindingContext, so the bindings and the handlers below read
		/// and write one shared view model.
		/// </summary>
		private OffModeViewModel _vm;

		/// <summary>
		/// Null while the page is not showing; the Initialize methods create these on appearing,
		/// and OnDisappearing disposes them.
		/// </summary>
		private SyncFTimePicker _timePicker;
		private SyncFPicker _dayPicker;

		private readonly Grid _contentGrid;
		private readonly Grid _layoutGrid;
		private readonly ToolbarItem _disconnectToolBarItem;
		private readonly DisconnectedView _disconnectedView;

		#endregion

		public OffModeView()
		{
			_vm = Bootstrapper.Instance.Container.Resolve<OffModeViewModel>();
			BindingContext = _vm;
			_layoutGrid = new Grid();
			Title = AppResources.SWIPEMENU_HOME;
			_disconnectedView = new DisconnectedView();

            // Tapping this item shows the disconnected overlay by adding it on top of the layout
            // grid; OnCloseClicked and the bindable callback remove it again.
            _disconnectToolBarItem = new ToolbarItem( string.Empty, Constants.SmallDisconnectedSpinnerImage, () =>
			{
			    _layoutGrid.Children.Add( _disconnectedView );
			} );

			#region Build controls

			var offModeButton = new DefaultButton( ImageOrientation.Right )
			{
				HeightRequest = 60,
				WidthRequest = 200,
				BackgroundColor = BelsavoColor.Gray60,
				HorizontalOptions = LayoutOptions.Center,
				FontSize = 30,
				TextColor = Color.White
			};
			offModeButton.SetBinding( DefaultButton.TextProperty, new Binding( SelectedDay ) );

			// NegationConverter inverts the flag, so the button is disabled while
			// AllGwHaveConnectionProblems is true.
			offModeButton.SetBinding( DefaultButton.IsEnabledProperty,
				new Binding( AllGwHaveConnectionProblems, converter: new NegationConverter() ) );


			offModeButton.Clicked += ( s, e ) =>
			{
				// The picker exists only between OnAppearing and OnDisappearing, so a click
				// outside that window does nothing.
				if ( _dayPicker != null )
				{
					// Preselects the view model's current day so the dialog opens on it.
					_dayPicker.SelectedItem = _vm.SelectedDay;
					_dayPicker.IsOpen = true;
				}
			};


			var offModeTimeButton = new TimeButton()
			{
				HeightRequest = 60,
				WidthRequest = 200
			};
			offModeTimeButton.SetBinding( TimeButton.HourProperty, new Binding( "SelectedHour" ) );
			offModeTimeButton.SetBinding( TimeButton.MinuteProperty, new Binding( "SelectedMinute" ) );
			offModeTimeButton.SetBinding( TimeButton.ButtonEnabledProperty,
				new Binding( IsTimeEnabledAndConnected ) );

			offModeTimeButton.Clicked += ( s, e ) =>
			{
				if ( _timePicker != null )
				{
					// The picker columns are hour, a literal ":" separator and minute;
					// OnTimePickerOkButtonClicked reads the same layout back at indexes 0 and 2.
					_timePicker.SelectedItem = new ObservableCollection<object> { _vm.SelectedHour, ":", _vm.SelectedMinute };
					_timePicker.IsOpen = true;
				}
			};

			var actionResult = new LabelActionResultLibPages
			{
				VerticalOptions = LayoutOptions.Center
			};
			actionResult.SetBinding( Label.TextProperty, new Binding( "PageErrorText" ) );

			var offInTimeContainer = new LabelLibPages
			{
				Text = AppResources.TITLE_ALLHOUSE_TURN_OFF,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				FontSize = Device.GetNamedSize( NamedSize.Medium, typeof( Label ) ),
				FontAttributes = FontAttributes.Bold
			};


			var offUntilLabel = new LabelLibPages
			{
				Text = AppResources.OFF_UNTIL,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				FontSize = Device.GetNamedSize( NamedSize.Medium, typeof( Label ) ),
			};

			var cmdConfirm = new DefaultButton( ImageOrientation.Right )
			{
				AutomationId = "cmdConfirm",
				Source = "img_04.png",
				FullSize = true,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.End
			};
			cmdConfirm.SetBinding( DefaultButton.ClickCommandProperty, new Binding( "ConfirmCommand" ) );
			cmdConfirm.SetBinding( DefaultButton.IsEnabledProperty,
				new Binding( AllGwHaveConnectionProblems, converter: new NegationConverter() ) );

			#endregion

			var background = new Image()
			{
				Source = ImageSource.FromFile( "background.png" ),
				Aspect = Aspect.Fill
			};

			// Rows 0 to 14: the constructor fills rows 0, 5, 6, 10, 13 and 14, and the day and
			// time pickers are added later into rows 8 and 12. Star row 13 absorbs spare height,
			// which keeps the confirm button in the 92-unit row 14 at the bottom.
			_contentGrid = new Grid()
			{
				RowDefinitions =
					{
						new RowDefinition() {Height = GridLength.Auto},
						new RowDefinition() {Height = 7},
						new RowDefinition() {Height = 40},

						new RowDefinition() {Height = GridLength.Auto},
						new RowDefinition() {Height = 10},
						new RowDefinition() {Height = 40},

						new RowDefinition() {Height = GridLength.Auto},
						new RowDefinition() {Height = 8},

						new RowDefinition() {Height = 10},
						new RowDefinition() {Height = 8},

						new RowDefinition() {Height = GridLength.Auto},
						new RowDefinition() {Height = 8},

						new RowDefinition() {Height = 10},
						new RowDefinition() {Height = GridLength.Star},
						new RowDefinition() {Height = 92},
					},
				Margin = new Thickness( 15, 15, 15, 35 )
			};

			_contentGrid.Children.Add( offInTimeContainer, 0, 0 );

			_contentGrid.Children.Add( offUntilLabel, 0, 5 );
			_contentGrid.Children.Add( offModeButton, 0, 6 );

			_contentGrid.Children.Add( offModeTimeButton, 0, 10 );

			_contentGrid.Children.Add( actionResult, 0, 13 );

			_contentGrid.Children.Add( cmdConfirm, 0, 14 );

			var scrollView = new ScrollView
			{
				Content = _contentGrid
			};

			_layoutGrid = new Grid();
			// The background is added first so the scroll view draws above it; the overlay, added
			// later, lands on top of both.
			_layoutGrid.Children.Add( background );
			_layoutGrid.Children.Add( scrollView );

			Content = _layoutGrid;

			// Set on the page itself, whose BindingContext is _vm, so the view model's connection
			// state flows into IsDisconnectedVisible.
			SetBinding( IsDisconnectedVisibleProperty, new Binding( AllGwHaveConnectionProblems ) );
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Pickers are rebuilt on each appearance because OnDisappearing discards them; the
			// close handler is subscribed here and unsubscribed in OnDisappearing, keeping one
			// subscription per appearance.
			InitializeDayPicker();
			InitializeTimePicker();
			_disconnectedView.CloseClicked += OnCloseClicked;
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			// Handlers are detached and the picker is removed from row 8 and disposed; nulling the
			// field lets InitializeDayPicker build a fresh one next time.
			if ( _dayPicker != null )
			{
				_dayPicker.IsOpen = false;
				_dayPicker.CustomOkButtonClicked -= OnDayPickerOkButtonClicked;
				_dayPicker.CustomCancelButtonClicked -= OnDayPickerCancelButtonClicked;
				_contentGrid.Children.Remove( _dayPicker );
				_dayPicker.Dispose();
				_dayPicker = null;
			}

			if ( _timePicker != null )
			{
				_timePicker.CustomOkButtonClicked -= OnTimePickerOkButtonClicked;
				_timePicker.CustomCancelButtonClicked -= OnTimePickerCancelButtonClicked;

				_timePicker.IsOpen = false;
				_contentGrid.Children.Remove( _timePicker );
				_timePicker.Dispose();
				_timePicker = null;
			}

			// Clears the midnight flag that OnTimePickerOkButtonClicked may have set.
			_vm.Midnight = false;
			_disconnectedView.CloseClicked -= OnCloseClicked;
		}

		private void InitializeDayPicker()
		{
			// Se asegura que se cree el picker solo una vez
			if ( _dayPicker == null )
			{
				// A dialog-mode picker whose items come from the view model's DayItems list.
				_dayPicker = new SyncFPicker( Syncfusion.SfPicker.XForms.PickerMode.Dialog )
				{
					HeaderText = AppResources.DAY_PICKER_TITLE
				};
				_dayPicker.SetBinding( Syncfusion.SfPicker.XForms.SfPicker.ItemsSourceProperty,
					new Binding( DayItems ) );

				_dayPicker.CustomOkButtonClicked += OnDayPickerOkButtonClicked;
				_dayPicker.CustomCancelButtonClicked += OnDayPickerCancelButtonClicked;

				_contentGrid.Children.Add( _dayPicker, 0, 8 );
			}
		}

		private void InitializeTimePicker()
		{
			// Se asegura que se cree el picker solo una vez
			if ( _timePicker == null )
			{
				_timePicker = new SyncFTimePicker( Syncfusion.SfPicker.XForms.PickerMode.Dialog );

				_timePicker.CustomOkButtonClicked += OnTimePickerOkButtonClicked;
				_timePicker.CustomCancelButtonClicked += OnTimePickerCancelButtonClicked;

				_contentGrid.Children.Add( _timePicker, 0, 12 );
			}
		}

		private void OnDayPickerCancelButtonClicked( object sender, EventArgs e )
		{
			_dayPicker.IsOpen = false;
		}

		private void OnDayPickerOkButtonClicked( object sender, ButtonSelectionChangedEventArgs e )
		{
			// Takes the first selected entry as the day; a null NewValue or a non-string entry
			// sets SelectedDay to null.
			_vm.SelectedDay = e.NewValue?[0] as string;

			_dayPicker.IsOpen = false;
		}

		private void OnTimePickerCancelButtonClicked( object sender, EventArgs e )
		{
			_timePicker.IsOpen = false;
		}

		private void OnTimePickerOkButtonClicked( object sender, ButtonSelectionChangedEventArgs e )
		{
			Collection<object> value = e.NewValue;

			// Needs at least three entries (hour, separator, minute); with fewer, nothing changes
			// and the dialog stays open.
			if ( value != null && value.Count > 2 )
			{
				// Entries must be numeric strings: int.Parse throws ArgumentNullException when the
				// entry is not a string, and FormatException for non-numeric text.
				int hours = int.Parse( value[0] as string );
				int minutes = int.Parse( value[2] as string );

				// Example: ["24", ":", "30"] sets Midnight true and SelectedTime to 24 hours with
				// minutes forced to 0; ["07", ":", "45"] gives 07:45 with Midnight false.
				_vm.Midnight = hours == 24;
				_vm.SelectedTime = new TimeSpan( hours, _vm.Midnight ? 0 : minutes, 0 );

				_timePicker.IsOpen = false;
			}
		}

		#region Bindable callbacks

		public bool IsDisconnectedVisible
		{
			get => (bool)GetValue( IsDisconnectedVisibleProperty );
			set => SetValue( IsDisconnectedVisibleProperty, value );
		}

		/// <summary>
		/// True replaces the empty toolbar item with the disconnect item; false does the reverse
		/// and also removes the overlay. Removing both items before adding one keeps each at most
		/// once in ToolbarItems, since removing an absent item does nothing.
		/// </summary>
		static void OnIsDisconnectedVisible( BindableObject bindable, object oldValue, object newValue )
		{
			var view = bindable as OffModeView;
			if ( view != null )
			{
				if ( newValue is bool )
				{
					var isDisconnectedVisible = (bool)newValue;
					if ( isDisconnectedVisible )
					{
						view.ToolbarItems.Remove( view._disconnectToolBarItem );
						view.ToolbarItems.Remove( view.EmptyToolbarItem );
						view.ToolbarItems.Add( view._disconnectToolBarItem );
					}
					else
					{
						view.ToolbarItems.Remove( view.EmptyToolbarItem );
						view.ToolbarItems.Remove( view._disconnectToolBarItem );
						view.ToolbarItems.Add( view.EmptyToolbarItem );
						view._layoutGrid.Children.Remove( view._disconnectedView );
					}
				}
			}
		}

		#endregion


		/// <summary>
		/// The overlay's close button removes it; the disconnect toolbar item can add it again.
		/// </summary>
		private void OnCloseClicked( object sender, EventArgs arg )
		{
			_layoutGrid.Children.Remove( _disconnectedView );
		}
	}
}
