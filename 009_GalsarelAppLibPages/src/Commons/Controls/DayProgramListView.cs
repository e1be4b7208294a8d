/*
 * Shows ProgramTimeline items as rows with an edit button, a labelled summary timeline and a copy
 * column, and drives a copy flow through the items' own flags. EditClicked selects the clicked
 * item and runs EditCommand. CopyClicked greys the list, hides every edit button and leaves the
 * clicked item as the only one showing its copy button. Each row's check toggle is bound to the
 * negation of IsCopyVisible, so every other row then shows its toggle, whose state is written back
 * to the item's IsChecked.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Commons.Controls
{
    public class DayProgramListView : ListView
    {
        public static readonly BindableProperty EditCommandProperty = BindableProperty.Create(
            "EditCommand", typeof(ICommand), typeof(DayProgramListView));

        public static readonly BindableProperty CopyCommandProperty = BindableProperty.Create(
            "CopyCommand", typeof(ICommand), typeof(DayProgramListView));

        public DayProgramListView()
        {
            BackgroundColor = Color.Transparent;
            VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            ItemTemplate = new DataTemplate(() =>
            {
                ImageButton editBtn = new ImageButton
                {
                    Source = "program_edit.png",
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    HeightRequest = 45,
                    WidthRequest = 45,
                    Margin = new Thickness(0, 0, 0, 25),
                    ClickCommand = new Command((param) => EditClicked(param))
                };
                editBtn.SetBinding(IsVisibleProperty, new Binding("IsEditVisible", BindingMode.TwoWay));

                ImageButton copyBtn = new ImageButton
                {
                    Source = "copy.png",
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    HeightRequest = 45,
                    WidthRequest = 45,
                    Margin = new Thickness(0, 0, 0, 25),
                    ClickCommand = new Command((param) => CopyClicked(param))
                };
                copyBtn.SetBinding(IsVisibleProperty, new Binding("IsCopyVisible", BindingMode.TwoWay));
                
                var selectBtn = new ToggleButton(ColorToggleMode.Color)
                {
                    ColorMode = ColorToggleMode.Image,
                    OnColorSource = "option_on.png",
                    OffColorSource = "option_off.png",
                    BackgroundColor = BelsavoColor.Gray5,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Center,
                    HeightRequest = 20,
                    WidthRequest = 20,
                    SendContext = true
                };

                selectBtn.SetBinding(ToggleButton.ToggledProperty, new Binding("IsChecked", BindingMode.TwoWay));
                // This toggle is shown exactly when the copy button is hidden, so the copy column
                // of a row shows either copyBtn or this toggle, never both.
                selectBtn.SetBinding(IsVisibleProperty,
                    new Binding("IsCopyVisible", BindingMode.TwoWay, new NegationConverter()));

                var copyStackLayout = new StackLayout
                {
                    Children = {copyBtn, selectBtn}
                };
                // The whole copy column, button and toggle alike, is hidden while the item's
                // IsCopyPasteVisible is false, whatever IsCopyVisible says.
                copyStackLayout.SetBinding(IsVisibleProperty, "IsCopyPasteVisible");

                var belsavoSummaryTimeline = new BelsavoSummaryTimeline
                {
                    TimelineHeight = 40,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                belsavoSummaryTimeline.SetBinding(BelsavoSummaryTimeline.ItemsSourceProperty, new Binding("Items"));
                belsavoSummaryTimeline.SetBinding(BelsavoSummaryTimeline.LabelTextProperty, new Binding("Title"));

                // The edit and copy columns are fixed at 45 units to match the 45-unit buttons,
                // and the timeline takes the rest; all three children sit in row 0.
                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitionCollection()
                    {
                        new ColumnDefinition {Width = 45},
                        new ColumnDefinition {Width = GridLength.Star},
                        new ColumnDefinition {Width = 45}
                    },
                    BackgroundColor = Color.Transparent
                };

                grid.Children.Add(editBtn, 0, 0);
                grid.Children.Add(belsavoSummaryTimeline, 1, 0);
                grid.Children.Add(copyStackLayout, 2, 0);

                return new ViewCell { View = grid };
            });
        }

        public ICommand EditCommand
        {
            get { return (ICommand)GetValue(EditCommandProperty); }
            set { SetValue(EditCommandProperty, value); }
        }

        public ICommand CopyCommand
        {
            get { return (ICommand)GetValue(CopyCommandProperty); }
            set { SetValue(CopyCommandProperty, value); }
        }

        /// <summary>
        /// EditCommand runs with a null parameter even when the parameter is not a ProgramTimeline
        /// and SelectedItem was left unchanged, so a bound command has to read SelectedItem.
        /// </summary>
        public void EditClicked(object param)
        {
            var selectedItem = param as ProgramTimeline;
            if (selectedItem != null)
            {
                this.SelectedItem = selectedItem;
            }
            EditCommand?.Execute(null);
        }

        public void CopyClicked(object param)
        {
            // The grey background is set before the null check, so it changes even when the click
            // parameter is not a ProgramTimeline.
            this.BackgroundColor = BelsavoColor.Gray40;
            var currentProgramTimeline = param as ProgramTimeline;

            if (currentProgramTimeline == null)
                return;

            // ItemsSource must be an ObservableCollection<ProgramTimeline>: the direct cast throws
            // InvalidCastException for any other type, and a null source throws when enumerated.
            // With rows A, B and C and B clicked, all three lose their edit button, B keeps its
            // copy button, and A and C switch to their check toggles.
            foreach (var programTimeline in (ObservableCollection<ProgramTimeline>)ItemsSource)
            {
                programTimeline.IsEditVisible = false;
                programTimeline.IsCopyVisible = programTimeline == currentProgramTimeline;
            }
        }
    }
}
