// Stand-in for the Android part of the CarouselView.FormsPlugin package: its renderer, the base of the
// app's carousel renderer. The headless platform creates no renderers.
using CarouselView.FormsPlugin.Abstractions;
using Xamarin.Forms.Platform.Android;

namespace CarouselView.FormsPlugin.Android
{
    public class CarouselViewRenderer : ViewRenderer<CarouselViewControl, global::Android.Views.View>
    {
    }
}
