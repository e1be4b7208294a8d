/*
 * Represents one plant in a user's plant list, with identity, address, counters and geolocation
 * settings, and maps each field to a string with toJSonString.
 */
using System;
using System.Collections.Generic;

namespace RESTsrv.Client
{
    public class cUserPlant
    {
        public const string TAG_PlantId = "PlantId";
        /// <summary>
        /// Starts at -1, so an unset id maps to "-1", while the other integers start at 0.
        /// </summary>
        private Int32 _PlantId = -1;
        public Int32 PlantId
        {
            get
            {
                return _PlantId;
            }
            set
            {
                _PlantId = value;
            }
        }
        public const string TAG_PlantName = "PlantName";
        /// <summary>
        /// PlantName and Address go into the map unchanged, so a null stays null instead of
        /// throwing.
        /// </summary>
        private string _PlantName = "";
        public string PlantName
        {
            get
            {
                return _PlantName;
            }
            set
            {
                _PlantName = value;
            }
        }
        public const string TAG_Address = "Address";
        private string _Address = "";
        public string Address
        {
            get
            {
                return _Address;
            }
            set
            {
                _Address = value;
            }
        }
        public const string TAG_NumUsers = "NumUsers";
        private Int32 _NumUsers;
        public Int32 NumUsers
        {
            get
            {
                return _NumUsers;
            }
            set
            {
                _NumUsers = value;
            }
        }
        public const string TAG_Enabled = "Enabled";
        private Int32 _Enabled;
        public Int32 Enabled
        {
            get
            {
                return _Enabled;
            }
            set
            {
                _Enabled = value;
            }
        }

        #region Tabella PLantsGeolocations
        public const string TAG_GeolocEnable = "GeolocEnable";
        /// <summary>
        /// GeolocEnable defaults to 0 and, unlike in cGetPlant, is included in the map.
        /// </summary>
        private Int32 _GeolocEnable;
        public Int32 GeolocEnable
        {
            get
            {
                return _GeolocEnable;
            }
            set
            {
                _GeolocEnable = value;
            }
        }
        public const string TAG_Threshold = "Threshold";
        /// <summary>
        /// Int32 here, as in cGetPlant and cPlantCreationData, while cPlantInfo and
        /// cGetPlantsDevices keep Threshold as text.
        /// </summary>
        private Int32 _Threshold;
        public Int32 Threshold
        {
            get
            {
                return _Threshold;
            }
            set
            {
                _Threshold = value;
            }
        }
        #endregion Tabella PLantsGeolocations

        /// <summary>
        /// Produces seven entries, with integers converted by ToString. Example: PlantId 12,
        /// NumUsers 3 and Enabled 1 give "12", "3" and "1", and an untouched instance gives PlantId
        /// "-1".
        /// </summary>
        internal Dictionary<string, String> toJSonString()
        {
            return new Dictionary<string, String>()
            {
                {TAG_PlantId, PlantId.ToString()},
                {TAG_PlantName, PlantName},
                {TAG_Address, Address},
                {TAG_NumUsers, NumUsers.ToString()},
                {TAG_Enabled, Enabled.ToString()},
                {TAG_Threshold, Threshold.ToString()},
                {TAG_GeolocEnable, GeolocEnable.ToString()}
            };
        }


    }
}
