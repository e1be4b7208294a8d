/*
 * Builds the settings page in code and binds every control to a SettingsMainViewModel that the
 * constructor resolves through Bootstrapper. The page has a house-name row, a location-services
 * button, a thermostat list with two-way selection, and an add-thermostat button, all stacked in a
 * grid over a full-size background image. The house-name row swaps a read-only label for an
 * editable entry, driven by the view model's IsInEditHouseNameMode flag. The row's image button
 * runs its bound command and also moves focus or the keyboard, and OnAppearing clears focus from
 * the entry each time the page is shown.
 */
namespace Galsarel.App.LibPages
{
	using Galsarel.App.Common.Helpers;
	using static Galsarel.App.LibPages.Localization.AppResources;
// ReSharper disable FieldCanBeMadeReadOnly.Local

  using Xamarin.Forms;
  using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

  using Galsarel.App.LibPages.Commons.Controls;
  using Galsarel.App.LibPages.Commons.Controls.ListViews;
  using Galsarel.App.LibPages.Commons.Infrastructure;
  using Galsarel.App.LibPages.ViewModel;

  /// <summary>
  /// Settings main vie
  /// </summary>
  public class SettingsMainView : ViewBase
  {
    /// <summary>
    /// Binding path used as a plain string for the view model property of the same name; the label
    /// and entry both bind visibility through it.
    /// </summary>
    private const string IsInEditHouseNameMode = "IsInEditHouseNameMode";
    private readonly EntryLibPages _plantNameEdit;

    public SettingsMainView()
    {
      // Set before any binding is created, so each SetBinding below resolves against this view
      // model at once.
      this.BindingContext = Bootstrapper.InstanceOf<SettingsMainViewModel>();

      this.Title = SWIPEMENU_SETTINGS;
      // Resolved once here and captured by the button's Clicked handler below.
      var keyboardHelper = DependencyService.Get<IKeyboardHelper>();

      var plantNameInfo = new LabelLibPages
      {
        HorizontalTextAlignment = TextAlignment.Start,
        HorizontalOptions = LayoutOptions.Start
      };
      plantNameInfo.SetBinding(Label.TextProperty, new Binding(nameof(SettingsMainViewModel.HouseName)));
      // NegationConverter inverts the edit flag, so the label is visible only while not editing;
      // together with the entry's binding, exactly one of the two shows in their shared grid cell.
      plantNameInfo.SetBinding(IsVisibleProperty, new Binding( IsInEditHouseNameMode, BindingMode.Default, new NegationConverter()));

      var plantNameLabel = new LabelLibPages
      {
        Text = HOUSE_NAME,
        HorizontalTextAlignment = TextAlignment.Start,
        HorizontalOptions = LayoutOptions.StartAndExpand,
      };

      _plantNameEdit = new EntryLibPages
      {
        BackgroundColor = BelsavoColor.Gray20,
        VerticalOptions = LayoutOptions.Center,
        HorizontalTextAlignment = TextAlignment.Start,
        HeightRequest = 40,
        MaxLenght = 40,
        HorizontalOptions = LayoutOptions.FillAndExpand
      };

      // TwoWay writes typed text back to EditHouseName, which is a separate property from the
      // HouseName shown by the label.
      _plantNameEdit.SetBinding(Xamarin.Forms.Entry.TextProperty, new Binding(nameof(SettingsMainViewModel.EditHouseName), BindingMode.TwoWay));
      _plantNameEdit.SetBinding(IsVisibleProperty, new Binding(IsInEditHouseNameMode, BindingMode.Default));

      var plantNameButton = new ImageButton
      {
        Source = "img_04.png",
        VerticalOptions = LayoutOptions.CenterAndExpand,
        HorizontalOptions = LayoutOptions.End,
        HeightRequest = 40,
        WidthRequest = 40
      };

      // This binding replaces the static Source set in the initializer, so the icon follows
      // EditButtonImage.
      plantNameButton.SetBinding(ImageButton.SourceProperty, new Binding(nameof(SettingsMainViewModel.EditButtonImage)));
      plantNameButton.SetBinding(ImageButton.ClickCommandProperty, new Binding($"{nameof(SettingsMainViewModel.EditPlantNameCommand)}"));

      plantNameButton.Clicked += (sender, args) =>
        {
          // Returns without acting when the binding context is not a SettingsMainViewModel.
          if ( !( this.BindingContext is SettingsMainViewModel viewModel ) )
          {
            return;
          }

          // The flag is read when the handler runs; when true the keyboard is hidden, otherwise
          // focus moves to the entry so typing can begin.
          if ( viewModel.IsInEditHouseNameMode )
          {
            keyboardHelper.HideKeyboard();
          }
          else
          {
            this._plantNameEdit.Focus();
          }
        };

      // A star column gives the label or entry all width left over after the auto-sized button
      // column.
      var plantNameEditStack = new Grid
      {
        HorizontalOptions = LayoutOptions.Fill,

        ColumnDefinitions = new ColumnDefinitionCollection
          {
          new ColumnDefinition { Width = new GridLength( 1, GridUnitType.Star ) },
          new ColumnDefinition { Width = GridLength.Auto }
          }
      };
      // The label and the entry share cell (0,0); their opposite visibility bindings decide which
      // one is drawn.
      plantNameEditStack.Children.Add(plantNameInfo, 0, 0);
      plantNameEditStack.Children.Add(_plantNameEdit, 0, 0);
      plantNameEditStack.Children.Add(plantNameButton, 1, 0);

      var houseLocationLabel = new LabelLibPages()
      {
        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
        FontAttributes = FontAttributes.Bold,
        HorizontalTextAlignment = TextAlignment.Start,
      };
      houseLocationLabel.SetBinding(Label.TextProperty, new Binding($"{nameof(SettingsMainViewModel.HouseAddress)}"));

      var locationServices = new ButtonNavigateLibPages(LOCATION_SERVICES, string.Empty, string.Empty);
      locationServices.SetBinding(ButtonNavigateLibPages.ClickCommandProperty, new Binding($"{nameof(SettingsMainViewModel.LocationServicesCommand)}"));

      var thermostatList = new ThermostatListView { RowHeight = 50 };
      thermostatList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, new Binding(nameof(SettingsMainViewModel.ThermostatList)));
      thermostatList.SetBinding(ThermostatListView.SelectedThermostatProperty, new Binding(nameof(SettingsMainViewModel.SelectedItem), BindingMode.TwoWay));

      var addThermostat = new ButtonNavigateLibPages(ADD_THERMOSTAT, string.Empty, "plus.png");
      addThermostat.SetBinding(ButtonNavigateLibPages.ClickCommandProperty, new Binding($"{nameof(SettingsMainViewModel.AddThermostatCommand)}"));

      var thermostatLabel = new LabelLibPages()
      {
        Text = HOME_THERMOSTAT,
        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
        TextColor = BelsavoColor.White80,
        FontAttributes = FontAttributes.Bold,
        HorizontalTextAlignment = TextAlignment.Start,
        HorizontalOptions = LayoutOptions.StartAndExpand
      };

      var thermostatListAdd = new StackLayout
      {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        Padding = new Thickness(15, 10, 15, 15),
        Orientation = StackOrientation.Horizontal,
        Children = { addThermostat },
        VerticalOptions = LayoutOptions.FillAndExpand
      };

      // Three auto rows hold the name label, the edit row and the location button, a fixed 50-unit
      // row holds the thermostat header, the star row gives the list all remaining height, and the
      // last auto row holds the add button.
      var grid = new Grid
      {
        RowDefinitions =
                {
                  new RowDefinition { Height = GridLength.Auto },
                  new RowDefinition { Height = GridLength.Auto },
                  new RowDefinition { Height = GridLength.Auto },
                  new RowDefinition { Height = 50 },
                  new RowDefinition { Height = GridLength.Star },
                  new RowDefinition { Height = GridLength.Auto }
                },
      };

      grid.Padding = new Thickness(16, 16, 16, 16);

      grid.Children.Add(plantNameLabel, 0, 0);
      grid.Children.Add(plantNameEditStack, 0, 1);
      grid.Children.Add(locationServices, 0, 2);
      grid.Children.Add(thermostatLabel, 0, 3);
      grid.Children.Add(thermostatList, 0, 4);
      grid.Children.Add(thermostatListAdd, 0, 5);

      var bgImage = new Image
      {
        Source = ImageSource.FromFile("background.png"),
        Aspect = Aspect.Fill
      };

      // Create layout
      this.Content = new AbsoluteLayout
      {
        Children = {
            // Add background image
            // These bounds will fill the AbsoluteLayout
            { bgImage,
              new Rectangle(0,
                         0,
                         1,
                         1),
              AbsoluteLayoutFlags.All },
            // Add the grid on top of background
            { grid, new Rectangle(0, 0, 1, 1),
              AbsoluteLayoutFlags.All }
                }
      };
    }

    protected override void OnAppearing()
    {
      base.OnAppearing();

      // Clears focus from the name entry whenever the page appears, after the base handling has
      // run.
      this._plantNameEdit.Unfocus();
    }
  }
}
