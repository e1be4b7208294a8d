/*
 * Builds a drop-down style picker out of plain grids. A header row shows either a placeholder
 * title or the chosen item's text, and a content grid below it holds one tappable row per item.
 * Setting Items rebuilds the content rows, and each row's visibility is bound to IsExpanded, so
 * the rows stay hidden until the picker opens. One tap recognizer drives the control: a tap flips
 * IsExpanded, and a tap on an item row also assigns SelectedItem, whose change callback updates
 * the header text through GetText and SetNewValue. While open from the header, the control sets
 * its own Grid row span so it can cover rows of a parent Grid below it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Commons.Controls
{
    public class SideMenuPicker : ContentView
    {
        /// <summary>
        /// The change callback ignores a null new value, so assigning null leaves the header
        /// showing the last selected text.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SideMenuPicker), null, BindingMode.OneWay, null, OnSelectedItemChanged);
        /// <summary>
        /// Any assignment rebuilds all item rows from scratch. Changes made inside an already
        /// assigned collection are not observed here.
        /// </summary>
        public static readonly BindableProperty ItemsProperty = BindableProperty.Create(nameof(Items), typeof(IEnumerable), typeof(SideMenuPicker), null, BindingMode.OneWay, null, OnItemsChanged);
        /// <summary>
        /// Its change callback only recolors textLabel, while the tap handler ignores all taps when
        /// this is false.
        /// </summary>
        public static readonly BindableProperty IsPickerEnabledProperty = BindableProperty.Create(nameof(IsPickerEnabled), typeof(bool), typeof(SideMenuPicker), true, BindingMode.OneWay, propertyChanged: OnIsPickerEnabledPropertyChanged);
        /// <summary>
        /// Every item row binds its IsVisible to this, and the tap handler toggles it. The default
        /// of false keeps the list closed at start.
        /// </summary>
        public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(SideMenuPicker), false, BindingMode.OneWay);
        public static readonly BindableProperty AddItemImageSourceProperty = BindableProperty.Create(nameof(AddItemImageSource), typeof(string), typeof(SideMenuPicker), "add.png", BindingMode.OneWay);
        public static readonly BindableProperty SelectItemImageSourceProperty = BindableProperty.Create(nameof(SelectItemImageSource), typeof(string), typeof(SideMenuPicker), "img_down.png", BindingMode.OneWay);
        /// <summary>
        /// Applied as HeightRequest to the header grid and to each item row grid through bindings.
        /// </summary>
        public static readonly BindableProperty RowHeightProperty = BindableProperty.Create(nameof(RowHeight), typeof(double), typeof(SideMenuPicker), 40.0, BindingMode.OneWay);
        /// <summary>
        /// Placeholder text shown in the header while no selection text is displayed.
        /// </summary>
        public static readonly BindableProperty SelectItemTitleProperty = BindableProperty.Create(nameof(SelectItemTitle), typeof(string), typeof(SideMenuPicker), "Select Item", BindingMode.OneWay);
        /// <summary>
        /// Font size for the title label, the selected-text label and every item label, all applied
        /// through bindings.
        /// </summary>
        public static readonly BindableProperty RowFontSizeProperty = BindableProperty.Create(nameof(RowFontSize), typeof(double), typeof(SideMenuPicker), 20.0, BindingMode.OneWay);

        public event EventHandler<SelectedItemChangedEventArgs> SelectedItemChanged;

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
        /// A single instance is attached to the header grid and to every item row grid, so the
        /// handler tells taps apart by the sender's BindingContext.
        /// </summary>
        TapGestureRecognizer _tapGestureRecognizer;
        Grid mainGrid;
        Grid contentMainGrid;
        Label titleLabel;
        Label textLabel;

        public SideMenuPicker()
        {
            // Created before the header is built because CreateSelectItemGrid attaches this
            // recognizer to it.
            _tapGestureRecognizer = new TapGestureRecognizer();
            _tapGestureRecognizer.Tapped += tapGestureRecognizer_Tapped;

            VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;

            var selectItemGrid = CreateSelectItemGrid();

            // Two auto-height rows hold the header in row 0 and the item list in row 1. The bottom
            // padding of 3 lets the 7F7F7F background show as a strip beneath the content.
            mainGrid = new Grid
            {
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },

                RowSpacing = 0,
                ColumnSpacing = 0,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("7F7F7F"),
                Padding = new Thickness(0, 0, 0, 3)
            };

            contentMainGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("999999")
            };

            mainGrid.Children.Add(selectItemGrid, 0, 0);
            mainGrid.Children.Add(contentMainGrid, 0, 1);

            Content = mainGrid;
        }

        /// <summary>
        /// Names a public property that GetText reads by reflection. When it is empty or
        /// whitespace, the item's ToString is used instead. It is a plain property, so changing it
        /// refreshes neither existing rows nor the header.
        /// </summary>
        public string DisplayMemberPath
        {
            get;
            set;
        }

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

        /// <summary>
        /// Runs only when the value actually changes. It converts the new item to display text and
        /// swaps which header label is visible.
        /// </summary>
        static void OnSelectedItemChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var picker = (SideMenuPicker)bindable;

            if (picker != null && newValue != null)
            {
                var textString = picker.GetText(newValue);
                SetNewValue(picker, textString);
            }
        }

        /// <summary>
        /// An empty string shows the title placeholder; any other text goes into textLabel. The old
        /// text stays in textLabel while it is hidden.
        /// </summary>
        public static void SetNewValue(SideMenuPicker picker, string newText)
        {
            picker.titleLabel.IsVisible = String.IsNullOrEmpty(newText);
            picker.textLabel.IsVisible = !String.IsNullOrEmpty(newText);

            if (!String.IsNullOrEmpty(newText))
            {
                picker.textLabel.Text = newText;
            }
        }

        public IEnumerable Items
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
        /// Clears only the content grid, leaving the header, then adds each item at the row
        /// matching its index. For example, a list of "A", "B", "C" yields rows 0, 1 and 2 in that
        /// order. A null value just empties the list.
        /// </summary>
        static void OnItemsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var element = (SideMenuPicker)bindable;
            if (element != null)
            {
                element.ClearRows(false);
                if (newValue != null)
                {
                    // The sequence is materialized once so that the indexed loop and Count work on
                    // any IEnumerable, including lazy ones.
                    var list = ((IEnumerable)newValue).Cast<object>().ToList();
                    for (var index = 0; index < list.Count; ++index)
                        element.AddItem(list[index], index);
                }
            }
        }

        public bool IsPickerEnabled
        {
            get
            {
                return (bool)GetValue(IsPickerEnabledProperty);
            }
            set
            {
                SetValue(IsPickerEnabledProperty, value);
            }
        }

        /// <summary>
        /// Only textLabel changes color; titleLabel stays white whether the picker is enabled or
        /// not.
        /// </summary>
        public static void OnIsPickerEnabledPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var sidePicker = (SideMenuPicker)bindable;
            var newValueBool = (bool)newValue;
            sidePicker.textLabel.TextColor = newValueBool ? Color.White : Color.DarkGray;
        }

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

        public string AddItemImageSource
        {
            get
            {
                return (string)GetValue(AddItemImageSourceProperty);
            }
            set
            {
                SetValue(AddItemImageSourceProperty, value);
            }
        }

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


        public string SelectItemTitle
        {
            get
            {
                return (string)GetValue(SelectItemTitleProperty);
            }
            set
            {
                SetValue(SelectItemTitleProperty, value);
            }
        }

        /// <summary>
        /// Builds the header. The title label and the selected-text label overlap in column 0, and
        /// the arrow image sits in the auto-width column 1. As a side effect it assigns the
        /// titleLabel and textLabel fields, which the property callbacks later use.
        /// </summary>
        Grid CreateSelectItemGrid()
        {
            titleLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.White,
            };
            titleLabel.SetBinding(Label.TextProperty, new Binding(nameof(SelectItemTitle), source: this));
            titleLabel.SetBinding(Label.FontSizeProperty, new Binding(nameof(RowFontSize), source: this));

            textLabel = new Label
            {
                IsVisible = false,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            textLabel.SetBinding(Label.FontSizeProperty, new Binding(nameof(RowFontSize), source: this));

            var selectItemImage = new Image
            {
                HeightRequest = 27,
                WidthRequest = 27,
                Margin = new Thickness(0, 0, 5, 0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };
            selectItemImage.SetBinding(Image.SourceProperty, new Binding(nameof(SelectItemImageSource), source: this));

            var selectItemSuperGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                BackgroundColor = Color.FromHex("999999"),
                Padding = new Thickness(0, 0, 0, 3)
            };

            // The AutomationId joins a fixed prefix with this instance's hash code, so separate
            // pickers usually get distinct ids.
            var selectItemGrid = new Grid
            {
                AutomationId = "selectGrid_" + this.GetHashCode(),
                RowSpacing = 0,
                ColumnSpacing = 0,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("999999"),
                Padding = new Thickness(0, 0, 0, 3)
            };
            var _selectedRowGrid = selectItemGrid;
            _selectedRowGrid.ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Auto },
                };

            _selectedRowGrid.Children.Add(titleLabel, 0, 0);
            _selectedRowGrid.Children.Add(textLabel, 0, 0);
            _selectedRowGrid.Children.Add(selectItemImage, 1, 0);
            _selectedRowGrid.SetBinding(Grid.HeightRequestProperty, new Binding(nameof(RowHeight), source: this));

            // The header shares the recognizer with the item rows. Its BindingContext is the one
            // inherited from the picker.
            _selectedRowGrid.GestureRecognizers.Add(_tapGestureRecognizer);

            // Spanning both columns centers the labels across the full width, so they sit
            // underneath the image column as well.
            Grid.SetColumnSpan(titleLabel, 2);
            Grid.SetColumnSpan(textLabel, 2);

            selectItemSuperGrid.Children.Add(selectItemGrid);

            return _selectedRowGrid;
        }

        /// <summary>
        /// The position becomes the Grid row. Rows are added without explicit RowDefinitions.
        /// </summary>
        void AddItem(object item, int position)
        {
            contentMainGrid.Children.Add(CreateItemGrid(item), 0, position);
        }

        /// <summary>
        /// Creates three nested grids per item. The outer one carries the item as BindingContext
        /// and the visibility binding, the middle one is a padded 999999 frame, and the inner one
        /// is the 7F7F7F tappable row holding the centered label.
        /// </summary>
        Grid CreateItemGrid(object item)
        {
            var superGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0
            };

            var rowSuperGrid = new Grid()
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                BackgroundColor = Color.FromHex("999999"),
                Padding = new Thickness(2, 3, 2, 0),
            };

            var selectItemGrid = new Grid()
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                BackgroundColor = Color.FromHex("7F7F7F"),
            };

            var _rowGrid = selectItemGrid;
            _rowGrid.SetBinding(Grid.HeightRequestProperty, new Binding(nameof(RowHeight), source: this));
            _rowGrid.GestureRecognizers.Add(_tapGestureRecognizer);
            // The text is computed once here. Later changes to DisplayMemberPath or to the item's
            // property do not update it.
            var text = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Text = GetText(item),
                TextColor = Color.White
            };
            text.SetBinding(Label.FontSizeProperty, new Binding(nameof(RowFontSize), source: this));
            _rowGrid.Children.Add(text);

            rowSuperGrid.Children.Add(_rowGrid);

            superGrid.Children.Add(rowSuperGrid);

            // The tap handler reads this value back, because the inner row grid inherits the
            // BindingContext from here.
            superGrid.BindingContext = item;
            // The binding names an explicit source so it keeps pointing at this picker even though
            // the BindingContext is now the item.
            superGrid.SetBinding(IsVisibleProperty, new Binding(nameof(IsExpanded), source: this));
            return superGrid;
        }

        /// <summary>
        /// With DisplayMemberPath "Name", an item whose Name is null gives an empty string, and so
        /// does a path naming no public property. Without a path, a null item also gives an empty
        /// string.
        /// </summary>
        public string GetText(object item)
        {
            string textString = string.Empty;

            if (!String.IsNullOrWhiteSpace(DisplayMemberPath))
            {
                var dmPath = item.GetType().GetRuntimeProperty(DisplayMemberPath);
                if (dmPath != null)
                    textString = dmPath.GetValue(item)?.ToString() ?? string.Empty;
            }
            else
            {
                if (item != null)
                    textString = item.ToString();

            }
            return textString;
        }


        /// <summary>
        /// Passing true clears all of mainGrid, header included. Passing false empties only the
        /// item list.
        /// </summary>
        public void ClearRows(bool all)
        {
            if (all)
            {
                mainGrid.Children.Clear();
                mainGrid.RowDefinitions.Clear();
            }
            else
            {
                contentMainGrid.Children.Clear();
                contentMainGrid.RowDefinitions.Clear();
            }
        }

        /// <summary>
        /// Every tap toggles IsExpanded first. A tap counts as a selection when the tapped grid's
        /// BindingContext is not a ViewModelBase. Item rows carry their item, so tapping one while
        /// the list is open closes it, sets SelectedItem and resets the span to 1. A header tap
        /// under a ViewModelBase context only opens or closes the list, spanning 4 rows while open.
        /// </summary>
        void tapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // A disabled picker ignores taps entirely, so it neither expands nor selects.
            if (sender != null && IsPickerEnabled)
            {
                var grid = sender as Grid;
                IsExpanded = !IsExpanded;
                if (!(grid.BindingContext is ViewModel.ViewModelBase))
                {
                    SelectedItem = grid.BindingContext;
                    Grid.SetRowSpan(this, 1);
                }
                else
                {
                    if (IsExpanded)
                    {
                        // The attached row span only has an effect when the picker sits inside a
                        // parent Grid.
                        Grid.SetRowSpan(this, 4);
                    }
                    else
                    {
                        Grid.SetRowSpan(this, 1);
                    }
                }
            }
        }

        /// <summary>
        /// Lets callers set the picker's row span in its parent Grid directly, for example to reset
        /// it from outside.
        /// </summary>
        public void SetGridRowSpan(int value)
        {
            Grid.SetRowSpan(this, value);
        }

    }
}
