using Galsarel.App.UserManager;
using Plugin.CurrentActivity;
using Xamarin.Forms;

[assembly: Dependency(typeof(Galsarel.App.Thermostat.Droid.ShutdownImplement))]

namespace Galsarel.App.Thermostat.Droid
{
    /// <summary>
    /// Closes the app: finishes the current activity.
    /// </summary>
    public class ShutdownImplement : IShutdown
    {
        public void Shutdown()
        {
            CrossCurrentActivity.Current.Activity.Finish();
        }
    }
}
