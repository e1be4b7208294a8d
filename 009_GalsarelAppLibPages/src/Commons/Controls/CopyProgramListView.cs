/*
 * Shows a list of ProfileProgramTimeline items and lets the user pick one of them. Each cell holds
 * a radio-style ToggleButton above a summary timeline. A click on a cell's button and a tap
 * anywhere on its grid both end in SelectItem, which reads the model from the button's
 * BindingContext. SelectItem clears the ListView's own SelectedItem, stores the model in
 * SelectedProfileProgram and marks only that model as IsSelected. It then runs SelectCommand with
 * a null parameter, so a bound command has to read SelectedProfileProgram instead of its argument.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Commons.Controls
{
    public class CopyProgramListView : ListView
    {
        public static readonly BindableProperty SelectCommandProperty = BindableProperty.Create(
            "SelectCommand", typeof(ICommand), typeof(CopyProgramListView));

        /// <summary>
        /// Holds the model last picked through SelectItem; it becomes null when the picked button's
        /// BindingContext is not a ProfileProgramTimeline.
        /// </summary>
        public static readonly BindableProperty SelectedProfileProgramProperty = BindableProperty.Create(
            "SelectedProfileProgram", typeof(ProfileProgramTimeline), typeof(CopyProgramListView));

        public CopyProgramListView()
        {
            // One recognizer instance is created here and added to the grid of every cell the
            // template builds, so the sender of Tapped, not this variable, tells which cell was
            // tapped.
            var _tapGestureRecognizer = new TapGestureRecognizer();
            _tapGestureRecognizer.Tapped += OnTapGestureRecognizerTapped;

            BackgroundColor = Color.Transparent;
            VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            ItemTemplate = new DataTemplate(() =>
            {
                var selectBtn = new ToggleButton(ColorToggleMode.Color)
                {
                    ColorMode = ColorToggleMode.Image,
                    OnColorSource = "option_on.png",
                    OffColorSource = "option_off.png",
                    BackgroundColor = Color.Transparent,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    Padding = new Thickness(0, 5, 0, 0),
                    HeightRequest = -1,
                    WidthRequest = -1,
                    ImageHeightRequest = 20,
                    ImageWidthRequest = 30,
                    Margin = new Thickness(95, 0, 0, 0),
                    Orientation = Galsarel.App.Common.ImageOrientation.TopToBottom,
                    IsRadio = true
                };
                // Text comes from the item's Title, and the on/off image from its IsSelected,
                // which SelectItem rewrites for every item on each pick.
                selectBtn.SetBinding(ToggleButton.TextProperty, new Binding("Title"));
                selectBtn.SetBinding(ToggleButton.ToggledProperty, new Binding("IsSelected"));
                selectBtn.SendContext = true;
                // SelectClicked passes the parameter on as a ToggleButton, so any parameter that
                // is not the button itself ends as a no-op.
                selectBtn.ClickCommand = new Command((param) => SelectClicked(param));

                var belsavoSummaryTimeline = new BelsavoSummaryTimeline
                {
                    TimelineHeight = 40,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(0, 0, 5, 0)
                };

                belsavoSummaryTimeline.SetBinding(BelsavoSummaryTimeline.ItemsSourceProperty, new Binding("Items"));

                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition
                        {
                            Width = new GridLength(1, GridUnitType.Star)
                        }
                    },
                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition
                        {
                            Height = new GridLength(30, GridUnitType.Absolute)
                        },
                        new RowDefinition
                        {
                            Height = GridLength.Auto
                        }
                    },
                    BackgroundColor = Color.Transparent
                };

                // Children.Add takes column then row, so the timeline sits in row 1 under the
                // button in the fixed 30-unit row 0.
                grid.Children.Add(belsavoSummaryTimeline, 0, 1);
                grid.Children.Add(selectBtn, 0, 0);
                grid.GestureRecognizers.Add(_tapGestureRecognizer);

                return new ViewCell { View = grid };
            });
        }

        public ICommand SelectCommand
        {
            get { return (ICommand) GetValue(SelectCommandProperty); }
            set { SetValue(SelectCommandProperty, value); }
        }

        public ProfileProgramTimeline SelectedProfileProgram
        {
            get { return (ProfileProgramTimeline) GetValue(SelectedProfileProgramProperty); }
            set { SetValue(SelectedProfileProgramProperty, value); }
        }

        /// <summary>
        /// Button clicks come in here, and unlike a tap on the grid this path does not check
        /// IsEnabled.
        /// </summary>
        public void SelectClicked(object param)
        {
            if (param != null)
                this.SelectItem(param as ToggleButton);
        }

        private void OnTapGestureRecognizerTapped(object sender, EventArgs e)
        {
            var view = sender as Grid;
            if (IsEnabled && view != null)
            {
                // This matches the exact type ToggleButton, so a subclass would not be found; with
                // no match SelectItem gets null and nothing changes.
                var radioBtn = view.Children?.FirstOrDefault(p => p.GetType() == typeof(ToggleButton));
                SelectItem(radioBtn);
            }
        }

        private void SelectItem(View view)
        {
            var selectBtn = view as ToggleButton;
            if (selectBtn != null)
            {
                ProfileProgramTimeline model = selectBtn.BindingContext as ProfileProgramTimeline;
                // This clears the ListView's own row selection, so the pick is held only in
                // SelectedProfileProgram and the items' IsSelected flags.
                this.SelectedItem = null;
                this.SelectedProfileProgram = model;
                var profileProgramTimelines = ItemsSource as ObservableCollection<ProfileProgramTimeline>;
                // The flags are rewritten only when ItemsSource is an
                // ObservableCollection<ProfileProgramTimeline>; with any other source
                // SelectedProfileProgram still changes but no IsSelected is touched. With items A,
                // B and C and B picked, A and C end false and B true, while a null model sets all
                // three false.
                if (profileProgramTimelines != null)
                    foreach (var item in profileProgramTimelines)
                        item.IsSelected = item == model;
                if (SelectCommand != null)
                    SelectCommand.Execute(null);
            }
        }
    }
}
