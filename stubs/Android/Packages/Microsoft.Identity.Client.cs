// Stand-in for the Android part of MSAL (Microsoft.Identity.Client): the activity hands it the result of
// an interactive sign-in's browser. No browser opens on this device (it is only recorded), so no
// sign-in waits for such a result.
using Android.App;
using Android.Content;

namespace Microsoft.Identity.Client
{
    public static class AuthenticationContinuationHelper
    {
        public static void SetAuthenticationContinuationEventArgs(int requestCode, Result resultCode, Intent data)
        {
        }
    }
}
