/*
 * Holds one device record as six string properties, each paired with a TAG_ constant that gives
 * its key, and turns them into a key-to-value map through toJSonString. Every backing field starts
 * as an empty string, so a fresh instance maps each key to "" rather than to null. The method
 * produces no JSON text itself, only the dictionary.
 */
using System;
using System.Collections.Generic;

namespace RESTsrv.Client
{
    public class cDevice
    {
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
        /// <summary>
        /// Enable is held as text, not as a number or bool, and the map carries whatever string was
        /// set.
        /// </summary>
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

        /// <summary>
        /// Builds a new dictionary on each call, keyed by the TAG_ constants and holding the
        /// property values as they are, with no conversion, so a property set to null becomes a
        /// null value instead of throwing. The collection initializer calls Add, so two equal keys
        /// would throw ArgumentException; the six tags here all differ.
        /// </summary>
        internal Dictionary<string, String> toJSonString()
        {
            return new Dictionary<string, String>()
            {
                {TAG_UserName, UserName},
                {TAG_DeviceName, DeviceName},
                {TAG_RegistrationId, RegistrationId},
                {TAG_Enable, Enable},
                {TAG_InOut, InOut},
                {TAG_DeviceDescription, DeviceDescription}
            };
        }
    }
}
