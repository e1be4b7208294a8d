// Stand-in for the Syncfusion.Xamarin.SfRating package (not served): the rating control as a
// Xamarin.Forms view whose Value is bindable.
using Xamarin.Forms;

namespace Syncfusion.SfRating.XForms
{
    /// <summary>
    /// Only Standard here, while Syncfusion's Precision also has Half and Exact.
    /// </summary>
    public enum Precision { Standard }

    public class SfRatingSettings
    {
        public Color RatedFill { get; set; }
        public Color RatedStroke { get; set; }
        public Color UnRatedFill { get; set; }
        public Color UnRatedStroke { get; set; }
    }

    public class SfRating : View
    {
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create("Value", typeof(double), typeof(SfRating), 0d, BindingMode.TwoWay);

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double ItemSize { get; set; }
        public Precision Precision { get; set; }
        public SfRatingSettings RatingSettings { get; set; }
    }
}
