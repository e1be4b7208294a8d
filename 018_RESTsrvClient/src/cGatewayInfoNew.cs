/*
 * Describes one gateway entry as six string properties with matching TAG_ key constants and
 * exposes them as a key-to-value map through toJSonString. It is the element type of
 * cGatewayInfos.GatewayInfo, which embeds an array of these as serialized JSON. All fields start
 * as empty strings, and the date-like properties are plain text with no parsing or format check.
 */
using System;
using System.Collections.Generic;

namespace RESTsrv.Client
{
    public class cGatewayInfoNew
    {
        public const string TAG_MacAddress = "MacAddress";
        private string _MacAddress = "";
        public string MacAddress
        {
            get
            {
                return _MacAddress;
            }
            set
            {
                _MacAddress = value;
            }
        }
        public const string TAG_PswOpen = "PswOpen";
        private string _PswOpen = "";
        public string PswOpen
        {
            get
            {
                return _PswOpen;
            }
            set
            {
                _PswOpen = value;
            }
        }
        public const string TAG_ConfigurationFileName = "ConfigurationFileName";
        private string _ConfigurationFileName = "";
        public string ConfigurationFileName
        {
            get
            {
                return _ConfigurationFileName;
            }
            set
            {
                _ConfigurationFileName = value;
            }
        }
        /// <summary>
        /// Held as a string, so the date format is whatever the caller stores.
        /// </summary>
        public const string TAG_LastPollingDate = "LastPollingDate";
        private string _LastPollingDate = "";
        public string LastPollingDate
        {
            get
            {
                return _LastPollingDate;
            }
            set
            {
                _LastPollingDate = value;
            }
        }
        public const string TAG_LastConfigurationDate = "LastConfigurationDate";
        private string _LastConfigurationDate = "";
        public string LastConfigurationDate
        {
            get
            {
                return _LastConfigurationDate;
            }
            set
            {
                _LastConfigurationDate = value;
            }
        }
        public const string TAG_Description = "Description";
        private string _Description = "";
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                _Description = value;
            }
        }


        /// <summary>
        /// Calls ToString on each property; for a string this returns the same string, so values
        /// are unchanged, but a property set to null throws NullReferenceException here instead of
        /// passing null through as cDevice's map does. Example: MacAddress left at its default
        /// yields the entry MacAddress -&gt; "".
        /// </summary>
        internal Dictionary<string, String> toJSonString()
        {
            return new Dictionary<string, String>()
            {
                {TAG_MacAddress, MacAddress.ToString()},
                {TAG_PswOpen, PswOpen.ToString()},
                {TAG_ConfigurationFileName, ConfigurationFileName.ToString()},
                {TAG_LastPollingDate, LastPollingDate.ToString()},
                {TAG_LastConfigurationDate, LastConfigurationDate.ToString()},
                {TAG_Description, Description.ToString()}
            };
        }
    }
}
