// Stand-in for the Syncfusion.Xamarin.SfRangeSlider package (not served): the slider as a
// Xamarin.Forms view whose Value is bindable.
using Xamarin.Forms;

namespace Syncfusion.SfRangeSlider.XForms
{
    public enum Orientation { Horizontal }

    public enum TickPlacement { None, BottomRight }

    public class SfRangeSlider : View
    {
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create("Value", typeof(double), typeof(SfRangeSlider), 0d, BindingMode.TwoWay);

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Plain properties here, unlike the bindable ones of Syncfusion's slider, so bindings and
        /// styles cannot set them.
        /// </summary>
        public double Minimum { get; set; }
        public double Maximum { get; set; }
        public double StepFrequency { get; set; }
        public Orientation Orientation { get; set; }
        public TickPlacement TickPlacement { get; set; }
        public bool ShowRange { get; set; }
        public bool ShowValueLabel { get; set; }
        public Color TrackColor { get; set; }
        public Color TrackSelectionColor { get; set; }
    }
}
