// Stand-in for Mono.Android's Android.Locations: the device's position comes from the settings
// GALSAREL_LATITUDE and GALSAREL_LONGITUDE (as in Plugin.Geolocator's stand-in). With them location
// is on and the GPS provider has that fix; without them location is off. Updates go to the
// requesting thread's Looper, as on Android, while the listener is registered: the first at once,
// then one each time the position of the settings (read each second) has moved minDistance or more
// from the last one sent (minTime is not waited).
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.OS;

namespace Android.Locations
{
    public enum Accuracy
    {
        Fine = 1,
        Coarse = 2,
        Medium = 2
    }

    public enum Power
    {
        Medium = 2,
        High = 3
    }

    public enum Availability
    {
        OutOfService = 0,
        TemporarilyUnavailable = 1,
        Available = 2
    }

    public class Criteria : Java.Lang.Object
    {
        public Accuracy Accuracy { get; set; }

        public Power PowerRequirement { get; set; }
    }

    public class Location : Java.Lang.Object
    {
        float accuracy;

        public Location(string provider)
        {
            Provider = provider;
        }

        public string Provider { get; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public bool HasAccuracy { get; private set; }

        public float Accuracy
        {
            get => accuracy;
            set
            {
                accuracy = value;
                HasAccuracy = true;
            }
        }

        /// <summary>
        /// Never reports speed, while Android GPS fixes can carry one.
        /// </summary>
        public bool HasSpeed => false;

        public float Speed => 0;

        // The great-circle distance in metres.
        public float DistanceTo(Location dest)
        {
            double Rad(double degrees) => degrees * Math.PI / 180;
            // Haversine on a sphere of radius 6371008.8 m, so one degree of latitude gives about
            // 111195 m; Android computes on the WGS84 ellipsoid, so its results differ slightly.
            var a = Math.Pow(Math.Sin(Rad(dest.Latitude - Latitude) / 2), 2) + Math.Cos(Rad(Latitude)) * Math.Cos(Rad(dest.Latitude)) * Math.Pow(Math.Sin(Rad(dest.Longitude - Longitude) / 2), 2);
            return (float)(2 * 6371008.8 * Math.Asin(Math.Sqrt(a)));
        }
    }

    public interface ILocationListener : Runtime.IJavaObject
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Bundle extras);
    }

    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";

        readonly List<ILocationListener> listeners = new List<ILocationListener>();

        internal LocationManager()
        {
        }

        // The position of the settings, to a metre; null when location is off.
        internal static Location Fix()
        {
            var latitude = System.Environment.GetEnvironmentVariable("GALSAREL_LATITUDE");
            var longitude = System.Environment.GetEnvironmentVariable("GALSAREL_LONGITUDE");
            if (latitude == null || longitude == null)
            {
                return null;
            }
            return new Location(GpsProvider)
            {
                Latitude = double.Parse(latitude, CultureInfo.InvariantCulture),
                Longitude = double.Parse(longitude, CultureInfo.InvariantCulture),
                Accuracy = 1
            };
        }

        static void CheckProvider(string provider)
        {
            // Only gps exists here; on Android the passive provider always exists and network
            // often does, so those names throw here but not there.
            if (provider != GpsProvider)
            {
                throw new Java.Lang.Exception("java.lang.IllegalArgumentException: provider doesn't exist: " + provider);
            }
        }

        public bool IsProviderEnabled(string provider) => provider == GpsProvider && Fix() != null;

        /// <summary>
        /// The criteria are ignored, since gps is the only provider there is to pick.
        /// </summary>
        public string GetBestProvider(Criteria criteria, bool enabledOnly) => !enabledOnly || IsProviderEnabled(GpsProvider) ? GpsProvider : null;

        public Location GetLastKnownLocation(string provider)
        {
            CheckProvider(provider);
            return Fix();
        }

        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            RequestLocationUpdates(provider, minTime, minDistance, listener, Looper.Current ?? throw new Java.Lang.Exception("java.lang.RuntimeException: Can't create handler inside thread that has not called Looper.prepare()"));
        }

        // The listener's calls come to the looper's thread.
        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener, Looper looper)
        {
            CheckProvider(provider);
            lock (listeners)
            {
                listeners.Add(listener);
            }
            var fix = Fix();
            Send(looper, provider, listener, fix);
            System.Threading.Timer moves = null;
            moves = new System.Threading.Timer(_ =>
            {
                lock (listeners)
                {
                    if (!listeners.Contains(listener))
                    {
                        moves.Dispose();
                        return;
                    }
                }
                var now = Fix();
                // Nothing is sent when location goes off after a fix, and only OnLocationChanged
                // is called when it comes on; Android would also call OnProviderDisabled or
                // OnProviderEnabled.
                if (now != null && (fix == null || fix.DistanceTo(now) >= minDistance))
                {
                    fix = now;
                    Send(looper, provider, listener, now);
                }
            }, null, 1000, 1000);
        }

        void Send(Looper looper, string provider, ILocationListener listener, Location fix)
        {
            looper.Post(() =>
            {
                lock (listeners)
                {
                    if (!listeners.Contains(listener))
                    {
                        return;
                    }
                }
                if (fix == null)
                {
                    listener.OnProviderDisabled(provider);
                }
                else
                {
                    listener.OnLocationChanged(fix);
                }
            });
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            lock (listeners)
            {
                listeners.Remove(listener);
            }
        }
    }

    public sealed class Geocoder : Java.Lang.Object
    {
        public Geocoder(Content.Context context)
        {
        }
    }

    public class LocationChangedEventArgs : EventArgs
    {
        public LocationChangedEventArgs(Location location)
        {
            Location = location;
        }

        public Location Location { get; }
    }

    public class ProviderDisabledEventArgs : EventArgs
    {
        public ProviderDisabledEventArgs(string provider)
        {
            Provider = provider;
        }

        public string Provider { get; }
    }

    public class ProviderEnabledEventArgs : EventArgs
    {
        public ProviderEnabledEventArgs(string provider)
        {
            Provider = provider;
        }

        public string Provider { get; }
    }

    public class StatusChangedEventArgs : EventArgs
    {
        public StatusChangedEventArgs(string provider, Availability status, Bundle extras)
        {
            Provider = provider;
            Status = status;
        }

        public string Provider { get; }

        public Availability Status { get; }
    }
}
