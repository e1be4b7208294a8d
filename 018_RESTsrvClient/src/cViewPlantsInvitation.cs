/*
 * One invitation entry with an id, an email and an expiration date. It is flattened into a string
 * dictionary keyed by the TAG_ constants.
 */
using System.Collections.Generic;

namespace RESTsrv.Client
{
    public class cViewPlantsInvitation
    {

        #region Costanti

        public const string TAG_InvitationId = "InvitationId";
        public const string TAG_Email = "Email";
        public const string TAG_ExpirationDate = "ExpirationDate";

        #endregion

        #region Member Variable

        private int _InvitationId = 0;
        private string _Email = "";
        /// <summary>
        /// ExpirationDate is kept as raw text; nothing here parses it or checks its format.
        /// </summary>
        private string _ExpirationDate = "";

        #endregion

        #region Public Propertyes

        public int InvitationId
        {
            get { return _InvitationId; }
            set { _InvitationId = value; }
        }
        public string Email
        {
            get { return _Email; }
            set { _Email = value; }
        }
        public string ExpirationDate
        {
            get { return _ExpirationDate; }
            set { _ExpirationDate = value; }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// All three keys are always written. The id goes through ToString, so an unset entry sends
        /// "0" along with two empty strings.
        /// </summary>
        internal Dictionary<string, string> toJSonString()
        {
            return new Dictionary<string, string>()
            {
                {TAG_InvitationId,InvitationId.ToString()},
                {TAG_Email,_Email},
                {TAG_ExpirationDate,ExpirationDate},
            };
        }
        #endregion
    }
}
