// Stand-in for the Xam.Plugin.Geolocator package (not served): the device's position comes from
// the settings GALSAREL_LATITUDE and GALSAREL_LONGITUDE (environment variables); without them the
// device has no fix.
using System;
using System.Globalization;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position)
        {
            Position = position;
        }

        public Position Position { get; }
    }

    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }
        event EventHandler<PositionEventArgs> PositionChanged;
        Task<Position> GetPositionAsync();
        Task StopListeningAsync();
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new Geolocator();

        class Geolocator : IGeolocator
        {
            public double DesiredAccuracy { get; set; }

            /// <summary>
            /// Nothing in this stub ever raises PositionChanged, while the package raises it for
            /// each new position once listening has started. DesiredAccuracy is stored but never
            /// read.
            /// </summary>
            public event EventHandler<PositionEventArgs> PositionChanged;

            public Task<Position> GetPositionAsync()
            {
                var latitude = Environment.GetEnvironmentVariable("GALSAREL_LATITUDE");
                var longitude = Environment.GetEnvironmentVariable("GALSAREL_LONGITUDE");
                if (latitude == null || longitude == null)
                    return Task.FromException<Position>(new InvalidOperationException("No position: GALSAREL_LATITUDE and GALSAREL_LONGITUDE are not set."));
                return Task.FromResult(new Position
                {
                    Latitude = double.Parse(latitude, CultureInfo.InvariantCulture),
                    Longitude = double.Parse(longitude, CultureInfo.InvariantCulture),
                    Timestamp = DateTimeOffset.Now
                });
            }

            // Nothing listens here, so there is nothing to stop.
            public Task StopListeningAsync() => Task.CompletedTask;
        }
    }
}
