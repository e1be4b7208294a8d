// Stand-in for Xamarin.Forms.Platform.Android's Xamarin.Forms.Forms: Init installs the headless platform
// (see Xamarin.Forms.Platform.Android/HeadlessPlatform.cs) in place of the Android one.
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public enum AndroidTitleBarVisibility
    {
        Default,
        Never
    }

    public static class Forms
    {
        // The context Forms was initialised with (the activity).
        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new PlatformServices();
            Device.Info = new HeadlessDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Ticker.SetDefault(new HeadlessTicker());
            DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
            DependencyService.Register<IDeserializer, PropertiesStore>();
            HeadlessPlatform.AnswerAlerts();
        }

        // Never takes the activity's title bar (its action bar) away.
        public static void SetTitleBarVisibility(Activity activity, AndroidTitleBarVisibility visibility) => activity.TitleBarHidden = visibility == AndroidTitleBarVisibility.Never;
    }
}
