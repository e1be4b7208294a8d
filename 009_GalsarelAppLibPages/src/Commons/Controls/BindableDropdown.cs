/*
 * Renders a dropdown as a header grid, which shows the selected item's text and an image, stacked
 * above a grid with one row per element of Items. The header and every row share one tap
 * recognizer, and each tap flips IsExpanded. IsExpanded is bound to the visibility of all rows, so
 * rows show only while the dropdown is expanded. A tap on a row whose BindingContext is not a
 * ViewModelBase makes that row's item the SelectedItem, which rewrites the header label and runs
 * SelectedItemCommand. Row text comes from GetText, either through the DisplayMemberPath property
 * found by reflection or from the item's ToString.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.ViewModel;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Commons.Controls
{
    public class BindableDropdown : ContentView
    {
        /// <summary>
        /// Name of a public property that GetText reads by reflection on each item; if left blank,
        /// the item's ToString is shown instead.
        /// </summary>
        public string DisplayMemberPath { get; set; }

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(BindableDropdown), null, BindingMode.OneWay, null, OnSelectedItemChanged);

        public object SelectedItem
        {
            get
            {
                return GetValue(SelectedItemProperty);
            }
            set
            {
                SetValue(SelectedItemProperty, value);
            }
        }

        public static readonly BindableProperty SelectedItemCommandProperty =
                    BindableProperty.Create(nameof(SelectedItemCommand), typeof(ICommand), typeof(BindableDropdown), null, BindingMode.TwoWay);

        public ICommand SelectedItemCommand
        {
            get => (ICommand)GetValue(SelectedItemCommandProperty);
            set => SetValue(SelectedItemCommandProperty, value);
        }

         /// <summary>
         /// Runs only when SelectedItem changes to a different value. A null new value leaves the
         /// header label and the command untouched, so clearing the selection keeps the previous
         /// text on screen.
         /// </summary>
         private static void OnSelectedItemChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var bindableDropdown = (BindableDropdown)bindable;

            if (bindableDropdown != null && newValue != null)
            {
                var text = bindableDropdown.GetText(newValue);
                // An item whose text comes out empty hides the header label rather than showing a
                // blank line; the old text stays in the label but is not visible.
                bindableDropdown._textLabel.IsVisible = !string.IsNullOrEmpty(text);

                if (!string.IsNullOrEmpty(text))
                    bindableDropdown._textLabel.Text = text;

                // The command gets no parameter, so a handler has to read the new choice from the
                // bound SelectedItem itself.
                bindableDropdown.SelectedItemCommand?.Execute(null);
            }
        }

        /// <summary>
        /// Read once, with a cast to Color, when each row is built in CreateItemGrid. It must
        /// therefore hold a Color, and changing it later does not repaint existing rows until Items
        /// is set again.
        /// </summary>
        public static readonly BindableProperty DropdownColorProperty =
                BindableProperty.Create(nameof(DropdownColor), typeof(object), typeof(BindableDropdown), BelsavoColor.White20);

        public object DropdownColor
        {
            get
            {
                return GetValue(DropdownColorProperty);
            }
            set
            {
                SetValue(DropdownColorProperty, value);
            }
        }

        /// <summary>
        /// Follows the same rule as DropdownColor: it is cast to Color for each row's separator
        /// line at the moment the row is built.
        /// </summary>
        public static readonly BindableProperty SeparatorColorProperty =
                       BindableProperty.Create(nameof(SeparatorColor), typeof(object), typeof(BindableDropdown), BelsavoColor.White20);

        public object SeparatorColor
        {
            get
            {
                return GetValue(SeparatorColorProperty);
            }
            set
            {
                SetValue(SeparatorColorProperty, value);
            }
        }

        public static readonly BindableProperty ItemsProperty =
            BindableProperty.Create(nameof(Items), typeof(IEnumerable), typeof(BindableDropdown), null, BindingMode.OneWay, null, OnItemsChanged);

        public System.Collections.IEnumerable Items
        {
            get
            {
                return (IEnumerable)GetValue(ItemsProperty);
            }
            set
            {
                SetValue(ItemsProperty, value);
            }
        }

        /// <summary>
        /// Rebuilds every row from scratch on each new Items value: existing rows are cleared, then
        /// one row per element is added in enumeration order. A null collection leaves the dropdown
        /// with no rows.
        /// </summary>
        private static void OnItemsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var dropdown = (BindableDropdown)bindable;
            if (dropdown != null)
            {
                // Passing false removes only the item rows, so the header grid in _mainGrid stays
                // in place.
                dropdown.ClearRows(false);

                if (newValue != null)
                {
                    // The sequence is copied into a list once so that each element's index can
                    // serve as its grid row; for example, three items land in rows 0, 1 and 2.
                    var items = ((IEnumerable)newValue).Cast<object>().ToList();
                    for (int i = 0; i < items.Count; i++)
                        dropdown.AddItem(items[i], i);
                }
            }
        }

        /// <summary>
        /// Bound to IsVisible on every row grid, so toggling it shows or hides all rows at once;
        /// the tap handler is what flips it.
        /// </summary>
        public static readonly BindableProperty IsExpandedProperty =
                BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(BindableDropdown), false);

        public bool IsExpanded
        {
            get
            {
                return (bool)GetValue(IsExpandedProperty);
            }
            set
            {
                SetValue(IsExpandedProperty, value);
            }
        }

        /// <summary>
        /// Image file name shown at the right of the header, bound to the header image's Source.
        /// </summary>
        public static readonly BindableProperty SelectItemImageSourceProperty =
           BindableProperty.Create(nameof(SelectItemImageSource), typeof(string), typeof(BindableDropdown), "ic_ComboSymbol.png");

        public string SelectItemImageSource
        {
            get
            {
                return (string)GetValue(SelectItemImageSourceProperty);
            }
            set
            {
                SetValue(SelectItemImageSourceProperty, value);
            }
        }

        /// <summary>
        /// Bound to HeightRequest on the header grid and on each row's text grid, so both follow
        /// later changes to it.
        /// </summary>
        public static readonly BindableProperty RowHeightProperty =
            BindableProperty.Create(nameof(RowHeight), typeof(double), typeof(BindableDropdown), 35.0);

        public double RowHeight
        {
            get
            {
                return (double)GetValue(RowHeightProperty);
            }
            set
            {
                SetValue(RowHeightProperty, value);
            }
        }

        public static readonly BindableProperty RowFontSizeProperty =
            BindableProperty.Create(nameof(RowFontSize), typeof(double), typeof(BindableDropdown), 20.0);

        public double RowFontSize
        {
            get
            {
                return (double)GetValue(RowFontSizeProperty);
            }
            set
            {
                SetValue(RowFontSizeProperty, value);
            }
        }

        /// <summary>
        /// Shared by the header and every row. The tapped Grid arrives as the sender, and the
        /// handler uses it to tell which one was tapped.
        /// </summary>
        readonly TapGestureRecognizer _tapGestureRecognizer;
        readonly Grid _mainGrid;
        readonly Grid _contentMainGrid;
        /// <summary>
        /// Assigned in CreateSelectItemGrid during construction rather than in a field initializer,
        /// and rewritten later by OnSelectedItemChanged.
        /// </summary>
        LabelLibPages _textLabel;

        public event EventHandler Clicked;
        public event EventHandler<SelectedItemChangedEventArgs> SelectedItemChanged;

        public BindableDropdown()
        {
            _tapGestureRecognizer = new TapGestureRecognizer();
            _tapGestureRecognizer.Tapped += tapGestureRecognizer_Tapped;

            VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;

            var selectItemGrid = CreateSelectItemGrid();

            // Row 0 holds the header and row 1 holds the item rows; the third row definition is
            // left empty.
            _mainGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                },
                RowSpacing = 0,
                ColumnSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            _contentMainGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            _mainGrid.Children.Add(selectItemGrid, 0, 0);
            _mainGrid.Children.Add(_contentMainGrid, 0, 1);

            Content = _mainGrid;
        }

        /// <summary>
        /// Builds the header, with the selected-text label in a star-width column and the image in
        /// an auto-width column. The label is then given a span of two columns, so it centers
        /// across the whole width and the image is drawn over its right edge.
        /// </summary>
        private Grid CreateSelectItemGrid()
        {
            _textLabel = new LabelLibPages();
            _textLabel.SetBinding(Label.TextProperty, new Binding("SelectItemTitle", source: this));
            _textLabel.HorizontalOptions = LayoutOptions.Center;
            _textLabel.VerticalOptions = LayoutOptions.Center;

            var image = new Image
            {
                HeightRequest = 27,
                WidthRequest = 27,
                Margin = new Thickness(0, 0, 5, 0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            image.SetBinding(Image.SourceProperty, new Binding("SelectItemImageSource", source: this));

            var innerborderGrid = new Grid()
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                BackgroundColor = BelsavoColor.White20,
                Padding = new Thickness(0, 0, 0, 3)
            };

            // Ties the automation id to this instance's hash code, so separate dropdowns on one
            // page usually get distinct ids.
            var grid = new Grid
            {
                AutomationId = "selectGrid_" + this.GetHashCode(),
                RowSpacing = 0,
                ColumnSpacing = 0,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = BelsavoColor.White20,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Auto }                  
                }
            };

            grid.Children.Add(_textLabel, 0, 0);
            grid.Children.Add(image, 1, 0);

            grid.SetBinding(Grid.HeightRequestProperty, new Binding("RowHeight", source: this));
            grid.GestureRecognizers.Add(_tapGestureRecognizer);
            Grid.SetColumnSpan(_textLabel, 2);

            innerborderGrid.Children.Add(grid);

            return grid;
        }

        /// <summary>
        /// Adds an item at the specified position.
        /// </summary>
        private void AddItem(object item, int position)
        {
            var itemGrid = CreateItemGrid(item);

            _contentMainGrid.Children.Add(itemGrid, 0, position);
        }

        /// <summary>
        /// Builds and returns item view.
        /// </summary>
        private Grid CreateItemGrid(object item)
        {
            var grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            // The cast throws if DropdownColor holds anything other than a Color.
            var dropdown = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                BackgroundColor = (Color)DropdownColor,
                Padding = new Thickness(0, 0, 0, 0)
            };

            var textGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0
            };

            textGrid.SetBinding(Grid.HeightRequestProperty, new Binding("RowHeight", source: this));
            // Uses the same recognizer as the header, so a tap on a row also flips IsExpanded.
            textGrid.GestureRecognizers.Add(_tapGestureRecognizer);

            var label = new LabelLibPages()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Text = GetText(item),
                TextColor = Color.White
            };

            // The separator shares the grid cell with the row content and sits at the top through
            // VerticalOptions.Start, so it draws a 1-unit line across each row's top edge.
            var box = new BoxView
            {
                Color = (Color)SeparatorColor,
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start
            };

            textGrid.Children.Add(label);
            dropdown.Children.Add(textGrid);
            grid.Children.Add(dropdown);
            grid.Children.Add(box);

            // The row grid's BindingContext is the item itself, and the tap handler reads it back
            // as the value to select.
            grid.BindingContext = item;

            // The explicit source keeps this binding on the dropdown even though the
            // BindingContext was just set to the item.
            grid.SetBinding(Grid.IsVisibleProperty, new Binding("IsExpanded", source: this));

            return grid;
        }

        /// <summary>
        /// Gets item's visual representation for the view.
        /// </summary>
        public string GetText(object item)
        {
            string visual = string.Empty;

            // For example, with DisplayMemberPath "Name" and an item whose Name is "Red", the
            // result is "Red". If the item has no such public property, or the property's value is
            // null, the result is an empty string.
            if (!string.IsNullOrWhiteSpace(DisplayMemberPath))
            {
                // GetRuntimeProperty also finds public properties inherited by the item's runtime
                // type.
                var prop = item.GetType().GetRuntimeProperty(DisplayMemberPath);

                if (prop != null)
                    visual = prop.GetValue(item)?.ToString() ?? string.Empty;
            }
            else if (item != null)
                visual = item.ToString();

            return visual;
        }

        /// <summary>
        /// Clears all the rows.
        /// </summary>
        public void ClearRows(bool all)
        {
            // With true, both the header and the item-rows grid are removed from _mainGrid,
            // leaving the control blank. With false, as OnItemsChanged uses it, only the item rows
            // go.
            if(all)
            {
                _mainGrid.Children.Clear();
                _mainGrid.RowDefinitions.Clear();
            }
            else
            {
                _contentMainGrid.Children.Clear();
                _contentMainGrid.RowDefinitions.Clear();
            }            
        }

        /// <summary>
        /// Clicked fires before anything changes, and then IsExpanded flips. Only after that is the
        /// tap sorted into a row pick or a header tap.
        /// </summary>
        void tapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if(sender != null)
            {
                Clicked?.Invoke(this, new EventArgs());
                var grid = sender as Grid;
                IsExpanded = !IsExpanded;

                // Rows carry their item as BindingContext, while the header inherits the
                // dropdown's own context, so a context that is a ViewModelBase is treated as a
                // header tap.
                if (grid != null && !(grid.BindingContext is ViewModelBase))
                {
                    SelectedItem = grid.BindingContext;

                    // A row pick has just collapsed the dropdown, so the control goes back to
                    // spanning one row of its parent Grid.
                    Grid.SetRowSpan(this, 1);
                }
                else
                {
                    // While expanded, the dropdown spans four rows of its parent Grid so its
                    // visible rows can overlap the rows below it. For example, a tap that opens it
                    // sets a span of 4, and a tap that closes it sets 1.
                    Grid.SetRowSpan(this, IsExpanded ? 4 : 1);
                }
            }
        }
    }
}
