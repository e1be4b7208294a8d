/*
 * Holds a plant's data for a push update and builds a string dictionary that carries only the
 * fields that are set. A string counts as set when it is not empty, and an int when it is not -1.
 * Lat and Lng are written unless their special handling for the value 200 leaves Lng out, and
 * Address may be sent empty in that case.
 */
using System;
using System.Collections.Generic;

namespace RESTsrv.Client
{
    public class cPushPlant
    {
        #region Costanti

        public const string TAG_PlantName = "PlantName";
        public const string TAG_Address = "Address";
        public const string TAG_City = "City";
        public const string TAG_Province = "Province";
        public const string TAG_CAP = "CAP";
        public const string TAG_Country = "Country";
        public const string TAG_Lat = "Lat";
        public const string TAG_Lng = "Lng";
        public const string TAG_Enabled = "Enabled";
        public const string TAG_GeolocEnable = "GeolocEnable";
        public const string TAG_Threshold = "Threshold";

        #endregion Costanti

        #region Member Variable

        /// <summary>
        /// Strings default to empty, which toJSonString treats as not set.
        /// </summary>
        private string _PlantName = "";

        private string _Address = "";

        private string _City = "";
        private string _Province = "";
        private string _CAP = "";
        private string _Country = "";

        /// <summary>
        /// Coordinates default to 0, and toJSonString writes them in every case except 200, so an
        /// untouched object sends Lat "0" and Lng "0".
        /// </summary>
        private double _Lat = 0;

        private double _Lng = 0;

        /// <summary>
        /// -1 means not set for these three ints. Any other value, 0 included, is written.
        /// </summary>
        private int _Enabled = -1;

        private int _GeolocEnable = -1;

        private int _Threshold = -1;

        #endregion Member Variable

        #region Public Properties

        public string PlantName { get { return _PlantName; } set { _PlantName = value; } }
        public string Address { get { return _Address; } set { _Address = value; } }
        public string City { get { return _City; } set { _City = value; } }
        public string Province { get { return _Province; } set { _Province = value; } }
        public string CAP { get { return _CAP; } set { _CAP = value; } }
        public string Country { get { return _Country; } set { _Country = value; } }

        public double Lat { get { return _Lat; } set { _Lat = value; } }

        public double Lng { get { return _Lng; } set { _Lng = value; } }
        public int Enabled { get { return _Enabled; } set { _Enabled = value; } }
        public int GeolocEnable { get { return _GeolocEnable; } set { _GeolocEnable = value; } }
        public int Threshold { get { return _Threshold; } set { _Threshold = value; } }


        #endregion Public Properties

        #region Internal Method

        /// <summary>
        /// Builds a new dictionary on each call. Keys appear only for fields that count as set,
        /// following the rules checked one by one below.
        /// </summary>
        internal Dictionary<string, string> toJSonString()
        {
            Dictionary<string, string> returnData = new Dictionary<string, string>();

            if (PlantName != String.Empty)
                returnData.Add(TAG_PlantName, PlantName);

            // An empty Address is still sent, with an empty value, when Lat and Lng both equal
            // 200. Otherwise it is left out.
            if (Address != String.Empty)
            {                
                returnData.Add(TAG_Address, Address);                
            }
            else if (Lng.Equals(200d))
            {
                if (Lat.Equals(200d))
                {
                    returnData.Add(TAG_Address, String.Empty);
                }
            }
            if (City != String.Empty)
                returnData.Add(TAG_City, City);
            if (Province != String.Empty)
                returnData.Add(TAG_Province, Province);
            if (CAP != String.Empty)
                returnData.Add(TAG_CAP, CAP);
            if (Country != String.Empty)
                returnData.Add(TAG_Country, Country);

            // Lat.ToString() is never empty, so this branch runs for every Lat except 200.
            // ToString follows the current culture, and Replace turns a comma decimal separator
            // into a dot, so 45,5 becomes 45.5. A Lat of 200 is written as "200".
            if (Lat.ToString() != String.Empty && !Lat.Equals(200d))
                returnData.Add(TAG_Lat, Lat.ToString().Replace(',', '.'));
            else if (Lat.Equals(200d))
                returnData.Add(TAG_Lat, 200d.ToString());

            // Lng is written with its own value only while Lat is not 200. When Lat is 200, Lng is
            // written as "200" only if it is also 200, and in any other case it is left out.
            if (Lng.ToString() != String.Empty && !Lat.Equals(200d))
                returnData.Add(TAG_Lng, Lng.ToString().Replace(',', '.'));
            else if (Lng.Equals(200d))
                returnData.Add(TAG_Lng, 200d.ToString());
            if (Enabled != -1)
                returnData.Add(TAG_Enabled, Enabled.ToString());
            if (GeolocEnable != -1)
                returnData.Add(TAG_GeolocEnable, GeolocEnable.ToString());
            if (Threshold != -1)
                returnData.Add(TAG_Threshold, Threshold.ToString());

            return returnData;
        }

        #endregion Internal Method

    }
}
