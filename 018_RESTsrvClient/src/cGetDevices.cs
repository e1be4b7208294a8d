/*
 * Represents one device row with its plant, registration and user fields, all stored as strings
 * with matching TAG_ key constants, and converts them into a string map with toJSonString. It is
 * the element type of the DevicesData arrays in the geolocalized-data result classes. Values go
 * into the map unchanged, so null stays null and nothing is formatted or validated.
 */
using System;
using System.Collections.Generic;

namespace RESTsrv.Client
{
    public class cGetDevices
    {
        /// <summary>
        /// PlantId is text here, while cGetPlantsGateways and cPlantInfo hold it as an Int32 that
        /// starts at -1.
        /// </summary>
        public const string TAG_PlantId = "PlantId";
        private string _PlantId = "";
        public string PlantId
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

        public const string TAG_DeviceName = "DeviceName";
        private string _DeviceName = "";
        public string DeviceName
        {
            get
            {
                return _DeviceName;
            }
            set
            {
                _DeviceName = value;
            }
        }
        public const string TAG_DeviceDescription = "DeviceDescription";
        private string _DeviceDescription = "";
        public string DeviceDescription
        {
            get
            {
                return _DeviceDescription;
            }
            set
            {
                _DeviceDescription = value;
            }
        }

        public const string TAG_RegistrationId = "RegistrationId";
        private string _RegistrationId = "";
        public string RegistrationId
        {
            get
            {
                return _RegistrationId;
            }
            set
            {
                _RegistrationId = value;
            }
        }
        public const string TAG_Enable = "Enable";
        private string _Enable = "";
        public string Enable
        {
            get
            {
                return _Enable;
            }
            set
            {
                _Enable = value;
            }
        }
        /// <summary>
        /// InOut is free text, and the class places no limit on its values.
        /// </summary>
        public const string TAG_InOut = "InOut";
        private string _InOut = "";
        public string InOut
        {
            get
            {
                return _InOut;
            }
            set
            {
                _InOut = value;
            }
        }

        public const string TAG_Provider = "Provider";
        private string _Provider = "";
        public string Provider
        {
            get
            {
                return _Provider;
            }
            set
            {
                _Provider = value;
            }
        }

        public const string TAG_UserName = "UserName";
        private string _UserName = "";
        public string UserName
        {
            get
            {
                return _UserName;
            }
            set
            {
                _UserName = value;
            }
        }

        /// <summary>
        /// Defaults to string.Empty, the same value as the "" used for the other fields.
        /// </summary>
        public const string TAG_UserGeolocId = "UserGeolocId";
        private string _UserGeolocId = string.Empty;
        public string UserGeolocId
        {
            get { return _UserGeolocId; }
            set { _UserGeolocId = value; }
        }

        /// <summary>
        /// Builds eight entries in a fixed order, and UserGeolocId is not one of them, so a value
        /// set there is absent from the map. Each value is the property as it stands; for example,
        /// a fresh instance gives PlantId -&gt; "" and Provider -&gt; "".
        /// </summary>
        internal Dictionary<string, String> toJSonString()
        {
            return new Dictionary<string, String>()
            {
                {TAG_PlantId, PlantId},
                {TAG_DeviceName, DeviceName},
                {TAG_DeviceDescription, DeviceDescription},
                {TAG_RegistrationId, RegistrationId},
                {TAG_Enable, Enable},
                {TAG_InOut, InOut},
                {TAG_Provider, Provider},
                {TAG_UserName, UserName}
            };
        }

    }
}
