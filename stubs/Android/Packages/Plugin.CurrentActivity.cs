// Stand-in for the Plugin.CurrentActivity package: the activity in front, which Activity's
// lifecycle (creation, resuming) sets, as the plugin's lifecycle callbacks do.
using Android.App;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivity();

        class CurrentActivity : ICurrentActivity
        {
            public Activity Activity { get; set; }
        }
    }
}
