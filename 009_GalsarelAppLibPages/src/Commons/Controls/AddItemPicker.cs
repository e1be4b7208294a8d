/*
 * Builds a tap-driven drop-down list in a three-row grid. The header row shows the selected item's
 * text or SelectItemTitle, the middle grid holds one row per entry of Items, and the bottom row is
 * an add row. Assigning Items runs OnItemsChanged, which clears the middle grid and calls AddItem
 * and then CreateItemGrid for each entry, with GetText turning the item into label text. All rows
 * share one tap recognizer, and each tap flips IsExpanded, which controls the visibility of the
 * item and add rows. The handler then tells rows apart by AutomationId, and either raises
 * AddItemClicked or sets SelectedItem and raises SelectedItemChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
namespace Galsarel.App.LibPages.Commons.Controls
{
    public class AddItemPicker : ContentView
    {
        #region Properties
        /// <summary>
        /// OnSelectedItemChanged keeps the header label in step with this value whenever it
        /// changes, whether a tap or a binding set it.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create("SelectedItem", typeof(Object), typeof(AddItemPicker), default(Object), BindingMode.TwoWay, null, OnSelectedItemChanged);
        /// <summary>
        /// OnItemsChanged runs when Items itself is assigned; adding to or removing from the same
        /// collection is not observed here, so the rows are not rebuilt.
        /// </summary>
        public static readonly BindableProperty ItemsProperty = BindableProperty.Create("Items", typeof(IEnumerable), typeof(AddItemPicker), default(IEnumerable), BindingMode.TwoWay, null, OnItemsChanged);
        /// <summary>
        /// Every item row and the add row bind their IsVisible to this, and the tap handler flips
        /// it on each tap.
        /// </summary>
        public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create("IsExpanded", typeof(bool), typeof(AddItemPicker), false, BindingMode.TwoWay);
        public static readonly BindableProperty AddItemImageSourceProperty = BindableProperty.Create("AddItemImageSource", typeof(string), typeof(AddItemPicker), "add.png", BindingMode.TwoWay);
        public static readonly BindableProperty SelectItemImageSourceProperty = BindableProperty.Create("SelectItemImageSource", typeof(string), typeof(AddItemPicker), "img_down.png", BindingMode.TwoWay);
        /// <summary>
        /// Applied as HeightRequest to the header, to each item row and to the add row alike.
        /// </summary>
        public static readonly BindableProperty RowHeightProperty = BindableProperty.Create("RowHeight", typeof(double), typeof(AddItemPicker), (double)35, BindingMode.TwoWay);
        public static readonly BindableProperty AddItemTitleProperty = BindableProperty.Create("AddItemTitle", typeof(string), typeof(AddItemPicker), "Add item...", BindingMode.TwoWay);
        public static readonly BindableProperty SelectItemTitleProperty = BindableProperty.Create("SelectItemTitle", typeof(string), typeof(AddItemPicker), "Select Item", BindingMode.TwoWay);

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set
            {
                SetValue(SelectedItemProperty, value);
            }
        }

        /// <summary>
        /// A null value puts SelectItemTitle back in the header. Any other value goes through
        /// GetText, so the header uses DisplayMemberPath as it is at that moment.
        /// </summary>
        private static void OnSelectedItemChanged(BindableObject bindable, object oldValue, object newValue)
        {
            AddItemPicker picker = bindable as AddItemPicker;
            if (picker != null)
            {
                if (newValue != null)
                {
                    picker.textLabel.Text = picker.GetText(newValue);
                }
                else
                {
                    picker.textLabel.Text = picker.SelectItemTitle;
                }
            }
        }

        public IEnumerable Items
        {
            get { return (IEnumerable)GetValue(ItemsProperty); }
            set
            {
                SetValue(ItemsProperty, value);
            }
        }

        /// <summary>
        /// Rebuilds the item area. Old rows are cleared first so they don't remain under the new
        /// ones. The entries are then copied to a list so each index can place item i in row i of
        /// contentMainGrid; for example, three strings land in rows 0, 1 and 2.
        /// </summary>
        private static void OnItemsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            AddItemPicker picker = bindable as AddItemPicker;
            if (picker != null)
            {
                picker.ClearRows(false);
                if (newValue != null)
                {
                    var list = (newValue as IEnumerable).Cast<object>().ToList();
                    for (int i = 0; i < list.Count; i++)
                        picker.AddItem(list[i], i);
                }
            }
        }


        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        public string AddItemImageSource
        {
            get { return (string)GetValue(AddItemImageSourceProperty); }
            set
            {
                SetValue(AddItemImageSourceProperty, value);
            }
        }

        public string SelectItemImageSource
        {
            get { return (string)GetValue(SelectItemImageSourceProperty); }
            set
            {
                SetValue(SelectItemImageSourceProperty, value);
            }
        }

        public double RowHeight
        {
            get { return (double)GetValue(RowHeightProperty); }
            set
            {
                SetValue(RowHeightProperty, value);
            }
        }

        public string AddItemTitle
        {
            get { return (string)GetValue(AddItemTitleProperty); }
            set
            {
                SetValue(AddItemTitleProperty, value);
            }
        }

        public string SelectItemTitle
        {
            get { return (string)GetValue(SelectItemTitleProperty); }
            set
            {
                SetValue(SelectItemTitleProperty, value);
            }
        }

        /// <summary>
        /// This is a plain property, not a bindable one. It is read when each row is built and when
        /// SelectedItem changes, so it should be set before Items; changing it later leaves the
        /// texts of existing rows as they were.
        /// </summary>
        public string DisplayMemberPath { get; set; }

        #endregion
        #region Attributes
        /// <summary>
        /// A single instance is attached to the header, every item row and the add row, and the
        /// handler uses the sender to know which row was tapped.
        /// </summary>
        private TapGestureRecognizer _tapGestureRecognizer;
        Grid mainGrid;
        Grid contentMainGrid;
        /// <summary>
        /// Kept as a field so OnSelectedItemChanged can rewrite the header text directly.
        /// </summary>
        LabelLibPages textLabel;
        #endregion
        #region Events

        public event EventHandler<SelectedItemChangedEventArgs> SelectedItemChanged;
        public event EventHandler AddItemClicked;

        #endregion
        #region Constructor
        public AddItemPicker()
        {
            // The recognizer must exist before CreateSelectItemGrid and CreateAddItemGrid run,
            // because both of them attach it.
            _tapGestureRecognizer = new TapGestureRecognizer();
            _tapGestureRecognizer.Tapped += tapGestureRecognizer_Tapped;
            VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;

            Grid selectItemGrid = CreateSelectItemGrid();
            Grid addItemGrid = CreateAddItemGrid();

            // Row 0 is the header, row 1 the item area and row 2 the add row. Auto heights let the
            // hidden rows take no space while IsExpanded is false.
            mainGrid = new Grid()
            {
                RowDefinitions =
                {
                    new RowDefinition(){Height = GridLength.Auto },
                    new RowDefinition(){Height = GridLength.Auto },
                    new RowDefinition(){Height = GridLength.Auto },
                },
                RowSpacing = 0,
                ColumnSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            contentMainGrid = new Grid()
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            mainGrid.Children.Add(selectItemGrid, 0, 0);
            mainGrid.Children.Add(contentMainGrid, 0, 1);
            mainGrid.Children.Add(addItemGrid, 0, 2);

            this.Content = mainGrid;
        }
        #endregion
        #region Methods

        private Grid CreateSelectItemGrid()
        {
            textLabel = new LabelLibPages();
            // These bindings pass the picker itself as Source, so they resolve against its
            // properties whatever BindingContext the inner views get.
            textLabel.SetBinding(Label.TextProperty, new Binding("SelectItemTitle", BindingMode.Default, null, null, null, this));
            textLabel.HorizontalOptions = LayoutOptions.Center;
            textLabel.VerticalOptions = LayoutOptions.Center;

            Image img = new Image()
            {
                HeightRequest = 27,
                WidthRequest = 27,
                Margin = new Thickness(0, 0, 5, 0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            img.SetBinding(Image.SourceProperty, new Binding("SelectItemImageSource", BindingMode.Default, null, null, null, this));

            // The AutomationId serves as the row's identity. tapGestureRecognizer_Tapped rebuilds
            // the same string from this picker's hash code and compares against it.
            Grid selectGrid = new Grid()
            {
                AutomationId = "selectGrid_"+GetHashCode().ToString(),
                RowSpacing = 0,
                ColumnSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = BelsavoColor.White20,

                ColumnDefinitions =
                {
                    new ColumnDefinition(){Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition(){Width = GridLength.Auto},
                }
            };

            selectGrid.Children.Add(textLabel, 0, 0);
            selectGrid.Children.Add(img, 1, 0);

            selectGrid.SetBinding(HeightRequestProperty, new Binding("RowHeight", BindingMode.Default, null, null, null, this));
            selectGrid.GestureRecognizers.Add(_tapGestureRecognizer);
            // Spanning both columns centres the text across the full width, while the image shares
            // column 1 on the right.
            Grid.SetColumnSpan(textLabel, 2);
            return selectGrid;
        }

        private Grid CreateAddItemGrid()
        {
            var addItemTitleLabel = new LabelLibPages();
            addItemTitleLabel.SetBinding(Label.TextProperty, new Binding("AddItemTitle", BindingMode.Default, null, null, null, this));
            addItemTitleLabel.HorizontalOptions = LayoutOptions.Center;
            addItemTitleLabel.VerticalOptions = LayoutOptions.Center;
            Grid.SetColumnSpan(addItemTitleLabel, 2);

            Image img = new Image()
            {
                HeightRequest = 27,
                WidthRequest = 27,
                Margin = new Thickness(5, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            img.SetBinding(Image.SourceProperty, new Binding("AddItemImageSource", BindingMode.Default, null, null, null, this));

            Grid addItemGrid = new Grid()
            {
                AutomationId = "addGrid_" + GetHashCode().ToString(),
                RowSpacing = 0,
                ColumnSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = BelsavoColor.White20,
                ColumnDefinitions =
                {
                    new ColumnDefinition(){Width = GridLength.Auto },
                    new ColumnDefinition(){Width = new GridLength(1, GridUnitType.Star)},
                }
            };

            var seperator = new BoxView()
            {
                Color = BelsavoColor.White20,
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
            };

            // Children added without a position land in cell (0,0). The spans widen the separator
            // and title across both columns, and the image stays in the Auto column on the left.
            addItemGrid.Children.Add(seperator);
            addItemGrid.Children.Add(img);
            addItemGrid.Children.Add(addItemTitleLabel);

            Grid.SetColumnSpan(seperator, 2);

            addItemGrid.SetBinding(HeightRequestProperty, new Binding("RowHeight", BindingMode.Default, null, null, null, this));
            // The add row stays hidden until a tap sets IsExpanded to true.
            addItemGrid.SetBinding(IsVisibleProperty, new Binding("IsExpanded", BindingMode.Default, null, null, null, this));
            addItemGrid.GestureRecognizers.Add(_tapGestureRecognizer);
            return addItemGrid;
        }

        /// <summary>
        /// position is the row index in contentMainGrid; OnItemsChanged passes the item's index in
        /// Items.
        /// </summary>
        private void AddItem(object item, int position)
        {
            var producedCardView = CreateItemGrid(item);
            contentMainGrid.Children.Add(producedCardView, 0, position);
        }

        private Grid CreateItemGrid(object item)
        {
            var itemGrid = new Grid()
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                BackgroundColor = BelsavoColor.White20,
            };

            LabelLibPages label = new LabelLibPages();
            label.Text = GetText(item);

            var seperator = new BoxView()
            {
                Color = BelsavoColor.White20,
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
            };

            itemGrid.Children.Add(seperator);
            itemGrid.Children.Add(label);
            // The item becomes the row's BindingContext so the tap handler can read it back as the
            // selection. The RowHeight and IsExpanded bindings below still reach the picker
            // because they name it as Source.
            itemGrid.BindingContext = item;

            itemGrid.SetBinding(HeightRequestProperty, new Binding("RowHeight", BindingMode.Default, null, null, null, this));
            itemGrid.SetBinding(IsVisibleProperty, new Binding("IsExpanded", BindingMode.Default, null, null, null, this));
            itemGrid.GestureRecognizers.Add(_tapGestureRecognizer);
            return itemGrid;
        }

        /// <summary>
        /// Returns the value of the DisplayMemberPath property as text when a path is set, and
        /// item.ToString() otherwise. For example, with path "Name" and an item whose Name is
        /// "Oslo", the result is "Oslo". A missing property, a null property value, or a null item
        /// with no path all give an empty string.
        /// </summary>
        public string GetText(object item)
        {
            var result = string.Empty;

            if (!string.IsNullOrWhiteSpace(DisplayMemberPath))
            {
                // Looks up a public property with exactly this name on the item's runtime type.
                var property = item.GetType().GetRuntimeProperty(DisplayMemberPath);

                if (property != null)
                {
                    result = property.GetValue(item)?.ToString() ?? string.Empty;
                }
            }
            else if (item != null)
            {
                result = item.ToString();
            }
            return result;
        }

        /// <summary>
        /// With all false, only the item rows are removed. With all true, the header, item area and
        /// add row are all removed from mainGrid, and nothing in this class adds them back.
        /// </summary>
        public void ClearRows(bool all)
        {
            if (all)
            {
                mainGrid.Children.Clear();
                mainGrid.RowDefinitions.Clear();
                return;
            }
            contentMainGrid.Children.Clear();
            contentMainGrid.RowDefinitions.Clear();
        }

        #endregion
        #region Events

        /// <summary>
        /// Every tap first toggles IsExpanded, so tapping an item or the add row also collapses the
        /// list. The tapped row is then dimmed for 100 ms as feedback.
        /// </summary>
        private async void tapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (sender != null)
            {
                Grid grid = sender as Grid;
                IsExpanded = !IsExpanded;
                grid.Opacity = 0.5;
                await Task.Delay(100);
                grid.Opacity = 1;

                // Item rows have no AutomationId, so they fall through both checks and become the
                // selection. Tapping the header row only toggles expansion.
                if (grid.AutomationId == "addGrid_" + this.GetHashCode().ToString())
                {
                    // Raised with null event args.
                    if (AddItemClicked!=null)
                        AddItemClicked(this, null);
                }
                else if (grid.AutomationId != "selectGrid_" + this.GetHashCode().ToString())
                {
                    // Setting SelectedItem runs OnSelectedItemChanged, so the header is updated
                    // before SelectedItemChanged is raised.
                    SelectedItem = grid.BindingContext;
                    if (SelectedItemChanged!=null)
                        SelectedItemChanged(this, new SelectedItemChangedEventArgs(SelectedItem));
                }
            }
        }

        #endregion
    }
}
