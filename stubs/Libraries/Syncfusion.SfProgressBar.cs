// Stand-in for the Syncfusion.Xamarin.SfProgressBar package (not served): the circular progress
// bar as a Xamarin.Forms content view whose Progress is bindable; progress is set at once.
using Xamarin.Forms;

namespace Syncfusion.XForms.ProgressBar
{
    public class SfCircularProgressBar : ContentView
    {
        public static readonly BindableProperty ProgressProperty =
            BindableProperty.Create("Progress", typeof(double), typeof(SfCircularProgressBar), 0d);

        public double Progress
        {
            get { return (double)GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }

        public bool IsIndeterminate { get; set; }
        public double IndeterminateAnimationDuration { get; set; }
        public bool ShowProgressValue { get; set; }
        public int SegmentCount { get; set; }
        public double TrackInnerRadius { get; set; }
        public double TrackOuterRadius { get; set; }
        public double IndicatorInnerRadius { get; set; }
        public double IndicatorOuterRadius { get; set; }
        public Color TrackColor { get; set; }
        public Color ProgressColor { get; set; }

        public void SetProgress(double progress, double animationDuration, Easing easing)
        {
            Progress = progress;
        }
    }
}
