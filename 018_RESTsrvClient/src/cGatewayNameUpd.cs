/*
 * Request body for renaming a gateway: a single Description entry in a string dictionary.
 */
using System.Collections.Generic;

namespace RESTsrv.Client
{
    public class cGatewayNameUpd
    {
        #region Costanti

        public const string TAG_Description = "Description";

        #endregion Costanti

        #region Member Variable

        private string _Description = "";

        #endregion Member Variable

        #region Public Properties

        public string Description { get { return _Description; } set { _Description = value; } }

        #endregion Public Properties

        #region Internal Method

        /// <summary>
        /// Description is written as it is, empty string included. Unlike cGatewayInfo no ToString
        /// is called, so a null passes through as a null value.
        /// </summary>
        internal Dictionary<string, string> toJSonString()
        {
            return new Dictionary<string, string>()
            {
                {TAG_Description,Description},
            };
        }

        #endregion Internal Method

    }
}
