// Stand-in for the Syncfusion.Xamarin.SfPicker package (not served): the picker as a Xamarin.Forms
// view. Its items are one column or a collection of columns; SelectedItem is the item (or one
// item per column), SelectedIndex is read from and written to it. Opening shows the footer view
// and loads the columns; changing SelectedItem raises SelectionChanged.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfPicker.XForms
{
    public enum PickerMode { Default, Dialog }

    public class SelectionChangedEventArgs : EventArgs
    {
        public object OldValue { get; internal set; }
        public object NewValue { get; internal set; }
    }

    public class ColumnLoadedEventArgs : EventArgs
    {
        public int Column { get; internal set; }
        public double ColumnWidth { get; set; }
        public bool EnableLooping { get; set; }
    }

    public class SfPicker : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create("ItemsSource", typeof(object), typeof(SfPicker), null);

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create("SelectedItem", typeof(object), typeof(SfPicker), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfPicker)b).SelectionChanged?.Invoke(b, new SelectionChangedEventArgs { OldValue = o, NewValue = n }));

        public static readonly BindableProperty IsOpenProperty =
            BindableProperty.Create("IsOpen", typeof(bool), typeof(SfPicker), false, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfPicker)b).OnIsOpenChanged((bool)n));

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
        public event EventHandler<ColumnLoadedEventArgs> OnColumnLoaded;
        public event EventHandler Opened;
        public event EventHandler Closed;

        public object ItemsSource
        {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        // The columns when ItemsSource holds collections, otherwise null (one column).
        IList[] Columns()
        {
            var items = ItemsSource as IList;
            if (items == null || items.Count == 0 || !items.Cast<object>().All(c => c is IList))
                return null;
            return items.Cast<IList>().ToArray();
        }

        // An int for one column, a collection of ints (one per column) for several.
        public object SelectedIndex
        {
            get
            {
                var columns = Columns();
                if (columns == null)
                    return (ItemsSource as IList)?.IndexOf(SelectedItem) ?? -1;
                var selected = SelectedItem as IList;
                return new ObservableCollection<int>(columns.Select((c, i) => selected != null && i < selected.Count ? c.IndexOf(selected[i]) : -1));
            }
            set
            {
                var columns = Columns();
                if (columns == null && value is int index && ItemsSource is IList items && index >= 0 && index < items.Count)
                    SelectedItem = items[index];
                else if (columns != null && value is IList indexes)
                    SelectedItem = new ObservableCollection<object>(columns.Select((c, i) => c[(int)indexes[i]]));
            }
        }

        /// <summary>
        /// PickerMode, the width, the header, looping and all the colour and font properties are
        /// stored but never read by this stub, whereas the package draws the picker with them.
        /// </summary>
        public PickerMode PickerMode { get; set; }
        public double PickerWidth { get; set; }
        public string HeaderText { get; set; }
        public View FooterView { get; set; }
        public bool ShowHeader { get; set; }
        public bool ShowFooter { get; set; }
        public bool EnableLooping { get; set; }
        public Color BorderColor { get; set; }
        public Color HeaderBackgroundColor { get; set; }
        public Color HeaderTextColor { get; set; }
        public Color ColumnHeaderBackgroundColor { get; set; }
        public Color ColumnHeaderTextColor { get; set; }
        public Color SelectedItemTextColor { get; set; }
        public Color UnSelectedItemTextColor { get; set; }
        public Color SelectionBackgroundColor { get; set; }
        public double SelectedItemFontSize { get; set; }
        public double UnSelectedItemFontSize { get; set; }

        void OnIsOpenChanged(bool open)
        {
            if (open)
            {
                // On opening, this stub shows only the footer view, not the header or the item
                // columns that the package draws. Any ColumnWidth or EnableLooping that a handler
                // sets on the event args is never read, while the package sizes and loops its
                // columns by them.
                Content = ShowFooter ? FooterView : null;
                var count = Columns()?.Length ?? 1;
                for (int i = 0; i < count; i++)
                    OnColumnLoaded?.Invoke(this, new ColumnLoadedEventArgs { Column = i });
                Opened?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                Content = null;
                Closed?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Dispose()
        {
            Content = null;
            FooterView = null;
        }
    }
}
