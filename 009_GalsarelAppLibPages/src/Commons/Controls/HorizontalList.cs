/*
 * Lays out the items of a bindable source as views in one horizontal StackLayout and keeps single
 * selection over items that implement ISelectable. Setting ItemsSource, or an Add notification
 * from it, clears the row and rebuilds every view from ItemTemplate on the main thread; Remove
 * notifications delete matching views one at a time. Each view carries a tap recognizer that runs
 * SelectedCommand, which marks the tapped item selected, clears the others and raises
 * SelectedItemChanged. Subclasses supply the template and can override SetItems, GetItemView and
 * the selection steps.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Commons.Controls
{
    public class HorizontalList : Grid
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create<HorizontalList, ICommand>(p => p.Command, default(ICommand), BindingMode.OneWay);
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create<HorizontalList, IEnumerable>(p => p.ItemsSource, default(IEnumerable), BindingMode.TwoWay,
            null, ItemsSourceChanged);
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create<HorizontalList, object>(p => p.SelectedItem, null, BindingMode.TwoWay);
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create<HorizontalList, DataTemplate>(p => p.ItemTemplate, default(DataTemplate), BindingMode.OneWay);
        /// <summary>
        /// Shared by every item view's tap recognizer; the tapped item arrives as the command
        /// parameter.
        /// </summary>
        protected readonly ICommand SelectedCommand;
        /// <summary>
        /// The grid's only child; it holds one view per shown item.
        /// </summary>
        protected readonly StackLayout ItemsStackLayout;

        /// <summary>
        /// Raised with the selected item as sender rather than with this control.
        /// </summary>
        public event EventHandler SelectedItemChanged;
        /// <summary>
        /// Raised with the item as sender after its view is built and before the view is added to
        /// the row.
        /// </summary>
        public event EventHandler ItemViewCreated;

        public HorizontalList()
        {
            // Items that are not ISelectable are ignored. SetSelected normally sets IsSelected, so
            // SelectedItem becomes the tapped item; an override that leaves it false stores null,
            // and SetSelectedItem then clears every item.
            SelectedCommand = new Command<object>(item =>
            {
                var selectable = item as ISelectable;
                if (selectable == null)
                    return;

                SetSelected(selectable);
                SelectedItem = selectable.IsSelected ? selectable : null;
                SetSelectedItem(selectable);
            });

            RowSpacing = 0;
            ColumnSpacing = 0;

            var stackLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            // Copies the grid's Padding as it is at construction; later changes to Padding do not
            // reach the stack.
            stackLayout.Padding = Padding;
            stackLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            stackLayout.Spacing = 0;

            ItemsStackLayout = stackLayout;

            Children.Add(ItemsStackLayout);
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        /// <summary>
        /// Sources that implement INotifyCollectionChanged are tracked for changes. Other sources
        /// are shown as they are when set.
        /// </summary>
        private static void ItemsSourceChanged(BindableObject bindable, IEnumerable oldValue, IEnumerable newValue)
        {
            var ctrl = (HorizontalList)bindable;

            if (oldValue != null)
            {
                var oc = oldValue as INotifyCollectionChanged;
                if (oc != null)
                    oc.CollectionChanged -= ctrl.OnItemsSourceCollectionChanged;
            }

            if (newValue != null)
            {
                var oc = newValue as INotifyCollectionChanged;
                if (oc != null)
                    oc.CollectionChanged += ctrl.OnItemsSourceCollectionChanged;
                // Builds the full set of views once. After that, Add notifications queue a
                // rebuild and Remove notifications update the views one at a time.
                ctrl.SetItems();
            }
        }

        /// <summary>
        /// Replace, Move and Reset notifications match no case and leave the views as they are.
        /// </summary>
        public void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        // Any Add rebuilds every view, not only the new ones.
                        SetItems();
                    }

                    break;

                case NotifyCollectionChangedAction.Remove:
                    if (e.OldItems != null)
                    {
                        foreach (object item in e.OldItems)
                        {
                            // Finds the view by reference equality of its BindingContext with the
                            // removed item.
                            var view = SearchItemView(item);

                            ItemsStackLayout.Children.Remove(view);
                        }

                        this.InvalidateLayout();
                    }
                    break;
            }
        }

        /// <summary>
        /// Moves to a pool thread only to post back to the main thread, so the rebuild runs after
        /// the current call returns. Each queued rebuild clears the row first, so several in a row
        /// end with the source as it was at the last run.
        /// </summary>
        protected virtual void SetItems()
        {
            Task.Run(() =>
            {
                SafeAddItems();
            });
        }

        void SafeAddItems()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                SetTimelineItems();
            });
        }

        private void SetTimelineItems()
        {
            // Clearing comes before the null check, so a null source leaves the row empty.
            ItemsStackLayout.Children.Clear();
            if (ItemsSource == null)
            {
                return;
            }
            foreach (var item in ItemsSource)
            {
                // Compares each item by reference with the last ISelectable in the source and
                // skips that one: for slots A, B and C only A and B get views.
                if (item != (object)ItemsSource.OfType<ISelectable>().Last())
                {
                    ItemsStackLayout.Children.Add(GetItemView(item));
                }
            }
        }

        protected View SearchItemView(object item)
        {
            return ItemsStackLayout.Children.FirstOrDefault(p => p.BindingContext == item);
        }

        protected virtual View GetItemView(object item)
        {
            // Returns null when the template's content is not a View.
            var itemView = ItemTemplate.CreateContent() as View;
            if (itemView == null)
                return null;

            itemView.BindingContext = item;

            var gesture = new TapGestureRecognizer
            {
                Command = SelectedCommand,
                CommandParameter = item
            };

            // The recognizer goes on the view and on every descendant, so a tap on any child, such
            // as the slot button, selects the item.
            AddGesture(itemView, gesture);

            if (ItemViewCreated != null)
                ItemViewCreated.Invoke(item, null);

            return itemView;
        }

        /// <summary>
        /// Recurses only through Layout&lt;View&gt; children; the same recognizer instance is
        /// shared by the whole tree.
        /// </summary>
        protected void AddGesture(View view, TapGestureRecognizer gesture)
        {
            view.GestureRecognizers.Add(gesture);

            var layout = view as Layout<View>;
            if (layout == null)
                return;

            foreach (var childView in layout.Children)
            {
                AddGesture(childView, gesture);
            }
        }

        protected virtual void SetSelected(ISelectable selectable)
        {
            selectable.IsSelected = true;
        }

        /// <summary>
        /// Leaves at most one item selected: only the item that is the same reference as
        /// selectedItem keeps IsSelected, and only while that item is itself selected.
        /// </summary>
        protected virtual void SetSelectedItem(ISelectable selectedItem)
        {
            foreach (ISelectable s in ItemsSource.OfType<ISelectable>())
            {
                s.IsSelected = selectedItem != null && s == selectedItem && selectedItem.IsSelected;
            }

            var handler = SelectedItemChanged;
            if (handler != null)
                handler(selectedItem, EventArgs.Empty);
        }
    }
}
