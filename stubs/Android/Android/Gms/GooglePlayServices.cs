// Stand-in for Google Play services (Android.Gms.Common, Android.Gms.Location): the API client and
// the location settings check. Location settings are satisfied when the device's location is on
// (LocationManager: the settings GALSAREL_LATITUDE / GALSAREL_LONGITUDE); otherwise there is no way
// to turn it on from the app (SettingsChangeUnavailable). A resolution dialog, if asked for, is
// declined: no dialog can be shown.
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.Gms.Common
{
    public sealed class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;
    }

    // The device's Play services are the stand-ins here.
    public sealed class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>
        /// Always Success, while on a device it reports whether Play services are present and up to
        /// date.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;

        // Missing, out of date, disabled or invalid Play services.
        public bool IsUserResolvableError(int errorCode) => errorCode is 1 or 2 or 3 or 9;
    }
}

namespace Android.Gms.Common.Apis
{
    public class CommonStatusCodes : Java.Lang.Object
    {
        public const int Success = 0;
        public const int ResolutionRequired = 6;
    }

    public sealed class Api : Java.Lang.Object
    {
        internal Api()
        {
        }
    }

    public sealed class Statuses : Java.Lang.Object
    {
        internal Statuses(int statusCode)
        {
            StatusCode = statusCode;
        }

        public int StatusCode { get; }

        public void StartResolutionForResult(Activity activity, int requestCode)
            => Looper.OnMainThread(() => activity.OnActivityResult(requestCode, Result.Canceled, null));
    }

    public class GoogleApiClient : Java.Lang.Object
    {
        readonly IConnectionCallbacks callbacks;

        GoogleApiClient(IConnectionCallbacks callbacks)
        {
            this.callbacks = callbacks;
        }

        /// <summary>
        /// Always reports a connection, with a null hint, on the main thread; the added APIs are
        /// ignored and failure listeners are never called.
        /// </summary>
        public void Connect() => Looper.OnMainThread(() => callbacks?.OnConnected(null));

        public interface IConnectionCallbacks : IJavaObject
        {
            void OnConnected(Bundle connectionHint);
            void OnConnectionSuspended(int cause);
        }

        public interface IOnConnectionFailedListener : IJavaObject
        {
            void OnConnectionFailed(ConnectionResult result);
        }

        public sealed class Builder : Java.Lang.Object
        {
            IConnectionCallbacks callbacks;

            public Builder(Context context)
            {
            }

            public Builder AddApi(Api api) => this;

            public Builder AddConnectionCallbacks(IConnectionCallbacks listener)
            {
                callbacks = listener;
                return this;
            }

            // Connecting to the stand-ins does not fail.
            public Builder AddOnConnectionFailedListener(IOnConnectionFailedListener listener) => this;

            public GoogleApiClient Build() => new GoogleApiClient(callbacks);
        }
    }
}

namespace Android.Gms.Location
{
    using Android.Gms.Common.Apis;

    public interface ILocationListener : IJavaObject
    {
        void OnLocationChanged(Android.Locations.Location location);
    }

    public sealed class LocationSettingsStatusCodes : CommonStatusCodes
    {
        public const int SettingsChangeUnavailable = 8502;
    }

    public sealed class LocationRequest : Java.Lang.Object
    {
        public const int PriorityHighAccuracy = 100;

        // Interval and priority matter to a provider that moves; this one does not.
        public LocationRequest SetInterval(long millis) => this;

        public LocationRequest SetFastestInterval(long millis) => this;

        public LocationRequest SetPriority(int priority) => this;
    }

    public sealed class LocationSettingsRequest : Java.Lang.Object
    {
        LocationSettingsRequest()
        {
        }

        public sealed class Builder : Java.Lang.Object
        {
            public Builder AddLocationRequest(LocationRequest request) => this;

            public Builder SetAlwaysShow(bool show) => this;

            public LocationSettingsRequest Build() => new LocationSettingsRequest();
        }
    }

    public sealed class LocationSettingsResult : Java.Lang.Object
    {
        internal LocationSettingsResult(Statuses status)
        {
            Status = status;
        }

        public Statuses Status { get; }
    }

    public interface ISettingsApi : IJavaObject
    {
    }

    public static class ISettingsApiExtensions
    {
        public static Task<LocationSettingsResult> CheckLocationSettingsAsync(this ISettingsApi api, GoogleApiClient client, LocationSettingsRequest locationSettingsRequest)
        {
            // The request and the client are ignored; only whether the device's location is on
            // counts.
            var on = Android.Locations.LocationManager.Fix() != null;
            return Task.FromResult(new LocationSettingsResult(new Statuses(on ? CommonStatusCodes.Success : LocationSettingsStatusCodes.SettingsChangeUnavailable)));
        }
    }

    public static class LocationServices
    {
        public static Api API { get; } = new Api();

        public static ISettingsApi SettingsApi { get; } = new SettingsClient();

        sealed class SettingsClient : Java.Lang.Object, ISettingsApi
        {
        }
    }
}
