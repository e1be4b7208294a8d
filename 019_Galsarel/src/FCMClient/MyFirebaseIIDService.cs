/*
 * Handles Firebase instance-ID token refreshes: OnTokenRefresh reads the new token, writes it to
 * logcat and passes it to SendRegistrationToServer, which stores it as the current push token,
 * reports it through cPushData.OnPushRegistered and traces it.
 */
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;

using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.UserManager;
using Firebase.Iid;
using Firebase.Messaging;
using it.calravia.thermostat;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace FCMClient
{
    [Service(Enabled = true, Exported = true)]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class MyFirebaseIIDService : FirebaseInstanceIdService
    {
        const string TAG = "MyFirebaseIIDService";
        public override void OnTokenRefresh()
        {
            var refreshedToken = Firebase.Iid.FirebaseInstanceId.Instance.Token;
            Android.Util.Log.Debug(TAG, "Refreshed token: " + refreshedToken);
            SendRegistrationToServer(refreshedToken);
        }

        void SendRegistrationToServer(string token)
        {           
                // Stored before OnPushRegistered runs, so handlers that read CurrentPushToken
                // already see the new value.
                cAppData.Instance.CurrentPushToken = token;
                cPushData.OnPushRegistered(token, 0);
                    
                cLogger.TraceIt(TAG, "FCM Registration Token: " + token, cLogger.enLoggingType.Debug, Utils.GetCurrentTime());              
        }
    }
}
