/*
 * Holds one plant-and-device location record as a mutable set of values: coordinates, two
 * geolocation enable flags, a threshold, a device-geolocated-out flag, device and plant
 * identifiers and a last distance. Every property reads and writes its backing field directly,
 * with no validation, conversion or change notification, so any range or consistency checks must
 * happen in the callers.
 */
namespace Galsarel.App.Common
{
    public class PlantListLoc
    {
        /// <summary>
        /// Coordinates are stored as single-precision floats, and nothing here limits them to valid
        /// latitude or longitude ranges.
        /// </summary>
        private float _latitude;
        private float _longitude;
        private bool _plantGeolocEnable;
        private bool _devGeolocEnable;
        /// <summary>
        /// Threshold is an int while LastDistance is a float; no code here compares the two or
        /// fixes their units.
        /// </summary>
        private int _threshold;
        private bool _devGeolocatedOut;
        private string _deviceName;
        private string _devRegistrationId;
        private string _plantName;
        private float _lastDistance;

        public float Latitude
        {
            get
            {
                return _latitude;
            }
            set
            {
                _latitude = value;
            }
        }
        public float Longitude
        {
            get
            {
                return _longitude;
            }
            set
            {
                _longitude = value;
            }
        }
        public bool PlantGeolocEnable
        {
            get
            {
                return _plantGeolocEnable;
            }
            set
            {
                _plantGeolocEnable = value;
            }
        }
        public bool DevGeolocEnable
        {
            get
            {
                return _devGeolocEnable;
            }
            set
            {
                _devGeolocEnable = value;
            }
        }
        public int Threshold
        {
            get
            {
                return _threshold;
            }
            set
            {
                _threshold = value;
            }
        }
        public bool DevGeolocatedOut
        {
            get
            {
                return _devGeolocatedOut;
            }
            set
            {
                _devGeolocatedOut = value;
            }
        }
        public string DeviceName
        {
            get
            {
                return _deviceName;
            }
            set
            {
                _deviceName = value;
            }
        }
        public string DevRegistrationId
        {
            get
            {
                return _devRegistrationId;
            }
            set
            {
                _devRegistrationId = value;
            }
        }
        public string PlantName
        {
            get
            {
                return _plantName;
            }
            set
            {
                _plantName = value;
            }
        }
        public float LastDistance
        {
            get
            {
                return _lastDistance;
            }
            set
            {
                _lastDistance = value;
            }
        }

        /// <summary>
        /// Leaves every field at its default: both coordinates and LastDistance are 0, all three
        /// flags are false, Threshold is 0 and the three strings are null, so readers of
        /// DeviceName, DevRegistrationId or PlantName must allow for null.
        /// </summary>
        public PlantListLoc()
        {
        }

        /// <summary>
        /// Parameter order differs from field order: devGeolocEnable comes eighth, after
        /// devRegistrationId, not next to plantGeolocEnable, so a positional call that swaps the
        /// two bools still compiles; named arguments avoid that mistake.
        /// </summary>
        public PlantListLoc(float latitude, float longitude, bool plantGeolocEnable, int threshold, bool devGeolocatedOut, string deviceName, string devRegistrationId, bool devGeolocEnable, string plantName, float lastDistance)
        {
            // Each argument is assigned exactly as given; strings may be null and no value is
            // checked.
            _latitude = latitude;
            _longitude = longitude;
            _plantGeolocEnable = plantGeolocEnable;
            _threshold = threshold;
            _devGeolocatedOut = devGeolocatedOut;
            _deviceName = deviceName;
            _devRegistrationId = devRegistrationId;
            _devGeolocEnable = devGeolocEnable;
            _plantName = plantName;
            _lastDistance = lastDistance;
        }
    }
}
