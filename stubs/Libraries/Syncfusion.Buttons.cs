// Stand-in for the Syncfusion.Xamarin.Buttons package (not served): the segmented control as a
// Xamarin.Forms view whose SelectedIndex is bindable; changing it raises SelectionChanged.
using System;
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public enum SegmentDisplayMode { Text }

    public enum SelectionIndicatorPosition { Fill }

    public class SelectionIndicatorSettings
    {
        public Color Color { get; set; }
        public int CornerRadius { get; set; }
        public int StrokeThickness { get; set; }
        public SelectionIndicatorPosition Position { get; set; }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public int Index { get; internal set; }
    }

    public class SfSegmentedControl : View
    {
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create("SelectedIndex", typeof(int), typeof(SfSegmentedControl), -1, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfSegmentedControl)b).SelectionChanged?.Invoke(b, new SelectionChangedEventArgs { Index = (int)n }));

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        /// <summary>
        /// ItemsSource and the style properties below are plain properties in this stub, so they
        /// cannot be bound, and changing them draws nothing, unlike the package, where they are
        /// bindable properties.
        /// </summary>
        public IEnumerable ItemsSource { get; set; }
        public SegmentDisplayMode DisplayMode { get; set; }
        public SelectionIndicatorSettings SelectionIndicatorSettings { get; set; } = new SelectionIndicatorSettings();
        public int VisibleSegmentsCount { get; set; }
        public double SegmentHeight { get; set; }
        public Thickness SegmentPadding { get; set; }
        public double SegmentCornerRadius { get; set; }
        public double CornerRadius { get; set; }
        public double BorderThickness { get; set; }
        public Color BorderColor { get; set; }
        public Color Color { get; set; }
    }
}
