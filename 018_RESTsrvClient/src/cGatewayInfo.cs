/*
 * Carries one gateway's MAC address, description, token and open password, and flattens them into
 * a string dictionary keyed by the TAG_ constants.
 */
using System.Collections.Generic;

namespace RESTsrv.Client
{
    public class cGatewayInfo
    {
        public const string TAG_MacAddress = "MacAddress";
        public const string TAG_Description = "Description";
        public const string TAG_Token = "Token";
        public const string TAG_PwdOpen = "PwdOpen";
        /// <summary>
        /// TAG_Associato has no matching property and is not written by toJSonString.
        /// </summary>
        public const string TAG_Associato = "Associato";

        #region Public Properties

        public string MacAddress
        {
            get { return _MacAddress; }
            set { _MacAddress = value; }
        }

        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }

        public string Token
        {
            get { return _Token; }
            set { _Token = value; }
        }

        /// <summary>
        /// The property is named PswOpen, but it is written under the key TAG_PwdOpen, "PwdOpen".
        /// </summary>
        public string PswOpen
        {
            get { return _PswOpen; }
            set { _PswOpen = value; }
        }

        #endregion Public Properties

        #region Private Variables

        /// <summary>
        /// Fields start as empty strings. toJSonString calls ToString on each property, so a
        /// property set to null makes that call throw NullReferenceException.
        /// </summary>
        private string _MacAddress = "";
        private string _Description = "";
        private string _Token = "";
        private string _PswOpen = "";

        #endregion Private Variables

        #region Private Methods

        /// <summary>
        /// All four keys are always written, whether or not their values are empty.
        /// </summary>
        internal Dictionary<string, string> toJSonString()
        {
            return new Dictionary<string, string>()
            {
                {TAG_MacAddress,MacAddress.ToString()},
                {TAG_Description,Description.ToString()},
                {TAG_Token,Token.ToString()},
                {TAG_PwdOpen,PswOpen.ToString()},
            };
        }

        #endregion Private Methods
    }
}
