using Android.Content;
using CheckConnectivity;
using Xamarin.Forms;

namespace it.calravia.thermostat
{
    /// <summary>
    /// Registered by MainActivity for android.net.conn.CONNECTIVITY_CHANGE: on a change of network the
    /// connection state (Connection._NetConnection and its time) is checked again.
    /// </summary>
    public class ConnectivityReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            DependencyService.Get<cCheckConnectivity>().CheckConnection();
        }
    }
}
