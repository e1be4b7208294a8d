// Stand-in for Xamarin.Forms.Platform.Android's Xamarin.Forms.Forms: Init installs the headless platform
// (see Xamarin.Forms.Platform.Android/HeadlessPlatform.cs) in place of the Android one.
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new PlatformServices();
            Device.Info = new HeadlessDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Ticker.SetDefault(new HeadlessTicker());
            DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
            DependencyService.Register<IDeserializer, PropertiesStore>();
            HeadlessPlatform.AnswerAlerts();
        }
    }
}
